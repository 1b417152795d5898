/*
 * Converts an update-storage RPC reply into the service response DTO, and every branch copies the
 * result and message. An Ok reply with non-blank storage text is deserialized into a NewStorage to
 * fill the id, type, name and details. Otherwise those fields stay null. When the Source string is
 * present, it is parsed again into a JSON node for the details.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using Jalridex.Mddso.Api.Dtos.Service;
using Jalridex.Mddso.Api.EventBus.Events.Storage.RpcResponses;

namespace Jalridex.Mddso.Api.Extensions;

public static class UpdateStorageEventRpcResponseExtensions
{
    public static UpdateServiceResponseDto ToUpdateServiceResponseDto(this UpdateStorageEventRpcResponse storageRpcResponse)
    {
        // Non-Ok replies also drop the response key, unlike every other branch, which copies it.
        if (storageRpcResponse.Result is not jalridex.mdss.eventbus.common.RpcResponse.ResultType.Ok)
        {
            return new UpdateServiceResponseDto
            {
                Result = storageRpcResponse.Result,
                ResponseMessage = storageRpcResponse.ResponseMessage,
                ResponseKey = null,
                Id = null,
                Type = null,
                Name = null,
                Details = null
            };
        }

        // An Ok reply without storage text keeps its key but has nothing to parse.
        if (string.IsNullOrWhiteSpace(storageRpcResponse.UpdatedStorage))
        {
            return new UpdateServiceResponseDto
            {
                Result = storageRpcResponse.Result,
                ResponseMessage = storageRpcResponse.ResponseMessage,
                ResponseKey = storageRpcResponse.ResponseKey,
                Id = null,
                Type = null,
                Name = null,
                Details = null
            };
        }

        try
        {
            // A null deserialization result is handled by null-conditional reads, leaving every
            // storage field null.
            var updatedStorage = JsonParser<NewStorage>.Deserialize(storageRpcResponse.UpdatedStorage);
            return new UpdateServiceResponseDto
            {
                Result = storageRpcResponse.Result,
                ResponseMessage = storageRpcResponse.ResponseMessage,
                ResponseKey = storageRpcResponse.ResponseKey,
                Id = updatedStorage?.Id,
                Type = updatedStorage?.StorageType,
                Name = updatedStorage?.Name,
                Details = updatedStorage is not null && !string.IsNullOrWhiteSpace(updatedStorage.Source)
                    ? JsonNode.Parse(updatedStorage.Source)
                    : null
            };
        }
        catch (JsonException)
        {
            // Invalid JSON raising a JsonException leaves the storage fields null instead of
            // failing the conversion.
            return new UpdateServiceResponseDto
            {
                Result = storageRpcResponse.Result,
                ResponseMessage = storageRpcResponse.ResponseMessage,
                ResponseKey = storageRpcResponse.ResponseKey,
                Id = null,
                Type = null,
                Name = null,
                Details = null
            };
        }
        catch (Exception)
        {
            // Any other exception from the parsing gets the same fallback, so nothing thrown
            // inside the try block escapes this method.
            return new UpdateServiceResponseDto
            {
                Result = storageRpcResponse.Result,
                ResponseMessage = storageRpcResponse.ResponseMessage,
                ResponseKey = storageRpcResponse.ResponseKey,
                Id = null,
                Type = null,
                Name = null,
                Details = null
            };
        }
    }
}
