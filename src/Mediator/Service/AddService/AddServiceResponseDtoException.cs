using System.Text.Json;
using System.Text.RegularExpressions;
using Jalridex.Mddso.Api.EventBus.Events.Storage.RpcResponses;

namespace Jalridex.Mddso.Api.Mediator.Service.AddService;

/// <summary>
/// Thrown when the storage service's answer to an add-storage request cannot be used (no or an
/// unreadable serialized storage). The message template's placeholder (e.g.
/// "{storageRpcResponse}") is replaced by the answer as JSON, which is also kept in
/// <see cref="Response"/>.
/// </summary>
public sealed partial class AddServiceResponseDtoException : Exception
{
    public AddServiceResponseDtoException(string messageTemplate, AddStorageEventRpcResponse? response)
        : base(FormatMessage(messageTemplate, response))
    {
        Response = response;
    }

    /// <summary>
    /// The storage service's answer.
    /// </summary>
    public AddStorageEventRpcResponse? Response { get; }

    private static string FormatMessage(string messageTemplate, AddStorageEventRpcResponse? response)
    {
        var serialized = response is null ? "null" : JsonSerializer.Serialize(response, response.GetType());
        return PlaceholderRegex().Replace(messageTemplate, _ => serialized);
    }

    [GeneratedRegex(@"\{[A-Za-z_][A-Za-z0-9_]*\}")]
    private static partial Regex PlaceholderRegex();
}
