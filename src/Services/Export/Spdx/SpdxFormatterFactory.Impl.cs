using Jalridex.Mddso.Api.Mediator.Export.Spdx;

namespace Jalridex.Mddso.Api.Services.Export.Spdx;

/// <summary>
/// Picks the formatter of the requested SPDX output format. (Its interfaces live in
/// SpdxFormatterFactory.cs of the first commit, hence this file's name.)
/// </summary>
public sealed class SpdxFormatterFactory : ISpdxFormatterFactory
{
    public ISpdxFormatter CreateSpdxFormatter(SpdxFormat spdxFormat) => spdxFormat switch
    {
        SpdxFormat.Json => new SpdxJsonFormatter(),
        SpdxFormat.Yaml => new SpdxYamlFormatter(),
        SpdxFormat.Xml => new SpdxXmlFormatter(),
        SpdxFormat.TagValue => new SpdxTagValueFormatter(),
        _ => throw new NotSupportedException($"SPDX format {spdxFormat} is not supported.")
    };
}
