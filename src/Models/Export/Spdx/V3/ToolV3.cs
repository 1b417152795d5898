namespace Jalridex.Mddso.Api.Models.Export.Spdx.V3;

/// <summary>
/// An SPDX 3 tool: the software that generated the document.
/// </summary>
public record ToolV3 : SbomElementV3
{
}
