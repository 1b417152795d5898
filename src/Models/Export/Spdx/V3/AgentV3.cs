namespace Jalridex.Mddso.Api.Models.Export.Spdx.V3;

/// <summary>
/// An SPDX 3 agent: someone or something that supplies or creates elements (e.g. a supplier).
/// </summary>
public record AgentV3 : SbomElementV3
{
}
