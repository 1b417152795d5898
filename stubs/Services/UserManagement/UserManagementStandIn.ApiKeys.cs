// Stand-in for the platform's user-management service: the API-key routes, on table user_api_keys.
// See UserManagementStandIn.cs.
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using Jalridex.Mddso.Api.EventBus.Events.ApiKey;
using Jalridex.Mddso.Api.EventBus.Events.ApiKey.RpcResponses;
using Mddso.Common.Data.Entities;
using Mddso.Common.Events.ApiKey;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace Jalridex.StandIn.Services.UserManagement;

internal sealed partial class UserManagementStandIn
{
    /// <summary>
    /// Stores a new key for an existing user; a value already stored is refused.
    /// </summary>
    private async Task<AddApiKeyRpcResponse> AddApiKey(AddApiKeyRpcEvent request, CancellationToken cancellationToken)
    {
        var dto = request.ApiKey;
        if (string.IsNullOrEmpty(dto.Value) || string.IsNullOrEmpty(dto.UserId))
        {
            return Reply<AddApiKeyRpcResponse>(RpcResponse.ResultType.BadRequest, "REST_API_MSG_INVALID_CONFIG",
                "An API key needs a value and a user.");
        }

        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        if (!await context.Users.AnyAsync(u => u.Id == dto.UserId, cancellationToken))
        {
            return Reply<AddApiKeyRpcResponse>(RpcResponse.ResultType.NotFound, "REST_API_MSG_FAILED_USER_NOT_FOUND",
                "The user could not be found.");
        }

        if (await context.UserApiKeys.AnyAsync(k => k.Value == dto.Value, cancellationToken))
        {
            return Reply<AddApiKeyRpcResponse>(RpcResponse.ResultType.BadRequest, "REST_API_MSG_FAILED_API_KEY_EXISTS",
                "The API Key already exists.");
        }

        var key = new UserApiKey
        {
            Value = dto.Value,
            UserId = dto.UserId,
            Type = dto.Type.ToString(),
            Scope = dto.Scope.ToString(),
            CreatedAt = dto.CreatedAt == default ? DateTime.UtcNow : dto.CreatedAt.ToUniversalTime()
        };
        context.UserApiKeys.Add(key);
        await context.SaveChangesAsync(cancellationToken);
        logger.LogInformation("API key {ApiKeyId} added for user {UserId}.", key.Id, key.UserId);

        var response = Success<AddApiKeyRpcResponse>("API Key was added successfully.");
        response.AddedApiKey = ToDto(key);
        return response;
    }

    /// <summary>
    /// Replaces the value of a stored key; NotFound when there is no such key.
    /// </summary>
    private async Task<UpdateApiKeyRpcResponse> UpdateApiKey(UpdateApiKeyRpcEvent request, CancellationToken cancellationToken)
    {
        if (string.IsNullOrEmpty(request.ApiKey.Value))
        {
            return Reply<UpdateApiKeyRpcResponse>(RpcResponse.ResultType.BadRequest, "REST_API_MSG_INVALID_CONFIG",
                "An API key needs a value.");
        }

        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        var key = await context.UserApiKeys.FirstOrDefaultAsync(k => k.Id == request.ApiKeyId, cancellationToken);
        if (key is null)
        {
            return Reply<UpdateApiKeyRpcResponse>(RpcResponse.ResultType.NotFound, "REST_API_MSG_FAILED_API_KEY_NOT_FOUND",
                "The API Key could not be found.");
        }

        key.Value = request.ApiKey.Value;
        await context.SaveChangesAsync(cancellationToken);
        logger.LogInformation("API key {ApiKeyId} updated.", key.Id);

        var response = Success<UpdateApiKeyRpcResponse>("API Key was updated successfully.");
        response.UpdatedApiKey = ToDto(key);
        return response;
    }

    /// <summary>
    /// One key by id, by stored (encrypted) value, or the user's newest key; NotFound when none.
    /// </summary>
    private async Task<GetApiKeyRpcResponse> GetApiKey(GetApiKeyRpcEvent request, CancellationToken cancellationToken)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        var key = await MatchingKeys(context.UserApiKeys.AsNoTracking(), request.QueryType, request.Value)
            .OrderByDescending(k => k.CreatedAt)
            .FirstOrDefaultAsync(cancellationToken);
        return key is null
            ? Reply<GetApiKeyRpcResponse>(RpcResponse.ResultType.NotFound, "REST_API_MSG_FAILED_API_KEY_NOT_FOUND",
                "The API Key could not be found.")
            : new GetApiKeyRpcResponse
            {
                Result = RpcResponse.ResultType.Success,
                ResponseKey = "REST_API_MSG_SUCCESS",
                ResponseMessage = "Successful request",
                ApiKey = ToDto(key)
            };
    }

    /// <summary>
    /// Every key matching the query, newest first (an empty list when none).
    /// </summary>
    private async Task<GetApiKeysRpcResponse> GetApiKeys(GetApiKeysRpcEvent request, CancellationToken cancellationToken)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        var keys = await MatchingKeys(context.UserApiKeys.AsNoTracking(), request.QueryType, request.Value)
            .OrderByDescending(k => k.CreatedAt)
            .ToListAsync(cancellationToken);
        return new GetApiKeysRpcResponse
        {
            Result = RpcResponse.ResultType.Success,
            ResponseKey = "REST_API_MSG_SUCCESS",
            ResponseMessage = "Successful request",
            ApiKeys = keys.Select(ToDto).ToList()
        };
    }

    private async Task<DeleteApiKeyRpcResponse> DeleteApiKey(DeleteApiKeyRpcEvent request, CancellationToken cancellationToken)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        var deleted = await context.UserApiKeys.Where(k => k.Id == request.ApiKeyId).ExecuteDeleteAsync(cancellationToken);
        if (deleted == 0)
        {
            return Reply<DeleteApiKeyRpcResponse>(RpcResponse.ResultType.NotFound, "REST_API_MSG_FAILED_API_KEY_NOT_FOUND",
                "The API Key could not be found.");
        }

        logger.LogInformation("API key {ApiKeyId} deleted.", request.ApiKeyId);
        return Success<DeleteApiKeyRpcResponse>("API Key was deleted successfully.");
    }

    /// <summary>
    /// Value and ApiKey both match the stored value (the gateway sends it encrypted).
    /// </summary>
    private static IQueryable<UserApiKey> MatchingKeys(IQueryable<UserApiKey> keys, ApiKeyQueryType queryType, string? value)
    {
        value ??= string.Empty;
        return queryType switch
        {
            ApiKeyQueryType.Id => keys.Where(k => k.Id == value),
            ApiKeyQueryType.Value or ApiKeyQueryType.ApiKey => keys.Where(k => k.Value == value),
            ApiKeyQueryType.UserId => keys.Where(k => k.UserId == value),
            _ => keys.Where(_ => false)
        };
    }

    private static ApiKeyDto ToDto(UserApiKey key) => new()
    {
        Id = key.Id,
        Value = key.Value,
        Type = Enum.TryParse<ApiKeyType>(key.Type, out var type) ? type : null,
        Scope = Enum.TryParse<ApiKeyScope>(key.Scope, out var scope) ? scope : null,
        UserId = key.UserId,
        Expiration = key.Expiration
    };
}
