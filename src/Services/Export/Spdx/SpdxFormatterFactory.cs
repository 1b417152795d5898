using Jalridex.Mddso.Api.Mediator.Export.Spdx;
using Jalridex.Mddso.Api.Models.Export.Spdx.V3;

namespace Jalridex.Mddso.Api.Services.Export.Spdx;

public interface ISpdxFormatterFactory
{
	ISpdxFormatter CreateSpdxFormatter(SpdxFormat spdxFormat);
}

public interface ISpdxFormatter
{
	string Format(SpdxExport spdxExport);
	/// <summary>
	/// Reports the content type that goes with the formatted output.
	/// </summary>
	string GetContentType();
}
