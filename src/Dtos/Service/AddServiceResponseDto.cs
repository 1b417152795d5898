using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Nodes;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.Dtos.Service;

/// <summary>
/// Only Details is nullable; the other properties carry no required modifier, so a response built
/// without them has null Id and Name and the default Type.
/// </summary>
[SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global")]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
[Serializable]
public sealed class AddServiceResponseDto : RpcResponse
{
    /// <summary>
    /// The unique id used to identify the service in the DB and cache it.
    /// </summary>
    public string Id { get; init; }

    /// <summary>
    /// The name of the service. Must be unique.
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
