using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Nodes;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.Dtos.Service;

/// <summary>
/// Shape matches the add response, so clients can read create and update results the same way;
/// Details may be null.
/// </summary>
[Serializable]
[SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global")]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
public class UpdateServiceResponseDto : RpcResponse
{
    /// <summary>
    /// The unique id used to identify the service.
    /// </summary>
    public string Id { get; init; }

    /// <summary>
    /// The name of the service.
    /// </summary>
    public string Name { get; init; }

    /// <summary>
    /// The type of the service which must match the <see cref="NewStorageType"/> enum.
    /// </summary>
    public NewStorageType Type { get; init; }

    /// <summary>
    /// The details of the service which are represented as a JSON node. 
    /// </summary>
    public JsonNode? Details { get; init; }
}
