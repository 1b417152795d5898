using Jalridex.Mddso.Api.Mediator.Export.Spdx;

namespace Jalridex.Mddso.Api.Services.Export.Spdx;

public interface ISpdxDocumentBuilderFactory
{
	ISpdxDocumentBuilder CreateSpdxDocumentBuilder(SpdxVersion version);
}
