namespace Jalridex.Mddso.Api.Models.Export.Spdx.V3;

/// <summary>
/// An SPDX 3 person: the user the document was generated for.
/// </summary>
public record PersonV3 : AgentV3
{
}
