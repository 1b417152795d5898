using System.Text.Json.Nodes;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using Jalridex.Mddso.Api.Dtos.Service;
using Jalridex.Mddso.Api.EventBus.Events.Storage.RpcResponses;
using Jalridex.Mddso.Api.Mediator.Service.AddService;

namespace Jalridex.Mddso.Api.Extensions;

/// <summary>
/// Converts the storage service's answer to an add-storage request into the service DTO returned
/// to the caller.
/// </summary>
public static class AddStorageEventRpcResponseExtensions
{
    /// <summary>
    /// Reads the created storage from the answer's serialized storage: its id, name and type, and
    /// its Source parsed as JSON for Details. The answer's result, message and key are kept.
    /// Throws <see cref="AddServiceResponseDtoException"/> when the serialized storage is missing
    /// or reads as null.
    /// </summary>
    public static AddServiceResponseDto ToAddServiceResponseDto(this AddStorageEventRpcResponse storageRpcResponse)
    {
        var storage = JsonParser<NewStorage>.Deserialize(storageRpcResponse.SerializedStorage ?? throw new
                AddServiceResponseDtoException("SerializedStorage is null for storageRpcResponse:{storageRpcResponse}", storageRpcResponse))
            ?? throw new AddServiceResponseDtoException(
                "Deserialization failed for storageRpcResponse: {storageRpcResponse}", storageRpcResponse);

        return new AddServiceResponseDto
        {
            Result = storageRpcResponse.Result,
            ResponseMessage = storageRpcResponse.ResponseMessage,
            ResponseKey = storageRpcResponse.ResponseKey,
            Id = storage.Id,
            Name = storage.Name,
            Type = storage.StorageType,
            Details = string.IsNullOrWhiteSpace(storage.Source) ? null : JsonNode.Parse(storage.Source),
        };
    }
}
