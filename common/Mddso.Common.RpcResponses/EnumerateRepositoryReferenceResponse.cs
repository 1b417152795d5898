/*
 * Carries a repository's reference names, its default reference and a reference total as init-only
 * properties filled through the parameterless JSON constructor.
 */
using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;
using System.Text.Json.Nodes;

namespace Mddso.Common.RpcResponses;

/// <summary>
/// Reply to EnumerateRepositoryReferencesEvent.
/// </summary>
[method: JsonConstructor]
[Serializable]
public sealed class EnumerateRepositoryReferenceResponse() : RpcResponse
{
    public JsonObject? Content { get; init; }
    public IEnumerable<string>? References { get; init; }
    public string? DefaultReference { get; init; }
    public uint? TotalReferences { get; init; }
}
