/*
 * Maps each user-management event name to the message-bus options used to publish or consume it.
 * Callers pass one of the string constants below to GetOptions, which looks it up in a private
 * dictionary built once when the type initializes. Every entry is created through
 * GetDirectEventBusOptions, so all share the "user" exchange and the "direct" type and differ only
 * in queue name and routing key.
 */
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.EventBus.Events;

// Note: DO NOT DELETE OR CHANGE ANY VALUES OF THESE ENTRIES
// New entries can be added to the end of the list
internal static class ApiToUserManagementEvents
{
    /// <summary>
    /// Exchange shared by every entry in Options; being private, callers only see it inside the
    /// returned options.
    /// </summary>
    private const string UserExchange = "user";
    
    /// <summary>
    /// These constants are the dictionary keys, not queue names; as const values they are inlined
    /// at compile time, so reading one does not by itself build Options.
    /// </summary>
    internal const string GetUsers = "GetUsersEvent";
    internal const string GetUserQuery = "GetUserQueryEvent";
    internal const string RegisterUser = "RegisterUserEvent";
    internal const string CreateUser = "CreateUserEvent";
    internal const string DeleteUser = "DeleteUserEvent";
    internal const string UpdateUser = "UpdateUserEvent";

    /// <summary>
    /// The API key and token groups carry an Rpc suffix in their key strings, unlike the user group
    /// above.
    /// </summary>
    internal const string AddApiKey = "AddApiKeyRpcEvent";
    internal const string GetApiKey = "GetApiKeyRpcEvent";
    internal const string GetApiKeys = "GetApiKeysRpcEvent";
    internal const string DeleteApiKey = "DeleteApiKeyRpcEvent";
    internal const string UpdateApiKey = "UpdateApiKeyRpcEvent";

    internal const string AddResetToken = "AddResetTokenRpcEvent";
    internal const string GetResetToken = "GetResetTokenRpcEvent";
    internal const string DeleteResetToken = "DeleteResetTokenRpcEvent";

    internal const string AddRefreshToken = "AddRefreshTokenRpcEvent";
    internal const string GetRefreshToken = "GetRefreshTokenRpcEvent";
    internal const string UpdateRefreshToken = "UpdateRefreshTokenRpcEvent";
    internal const string DeleteRefreshToken = "DeleteRefreshTokenRpcEvent";

    /// <summary>
    /// Unknown keys throw KeyNotFoundException and a null key throws ArgumentNullException; for
    /// example, GetUsers yields queue "get_users_queue", exchange "user", type "direct" and routing
    /// key "get_users".
    /// </summary>
    public static EventBusOptions GetOptions(string key) => Options[key];

    private static EventBusOptions GetDirectEventBusOptions(
        string queueName,
        string exchange,
        string routingKey)
    {
        // Fixes the exchange type to "direct" in the third argument position, between exchange and
        // routing key.
        return new EventBusOptions(queueName, exchange, "direct", routingKey);
    }
    
    /// <summary>
    /// Filled by collection-initializer Add calls, so a repeated key throws while the type
    /// initializes and every later GetOptions call then fails; each routing key is its queue name
    /// without the "_queue" suffix.
    /// </summary>
    private static readonly Dictionary<string, EventBusOptions> Options = new()
    {
        { GetUsers, GetDirectEventBusOptions("get_users_queue", UserExchange, "get_users") },
        { GetUserQuery, GetDirectEventBusOptions("get_user_query_queue", UserExchange, "get_user_query") },
        { RegisterUser, GetDirectEventBusOptions("register_user_queue", UserExchange, "register_user") },
        { CreateUser, GetDirectEventBusOptions("create_user_queue", UserExchange, "create_user") },
        { DeleteUser, GetDirectEventBusOptions("delete_user_queue", UserExchange, "delete_user") },
        { UpdateUser, GetDirectEventBusOptions("update_user_queue", UserExchange, "update_user") },
        { AddApiKey, GetDirectEventBusOptions("add_apikey_queue", UserExchange, "add_apikey") },
        { GetApiKey, GetDirectEventBusOptions("get_apikey_queue", UserExchange, "get_apikey") },
        { GetApiKeys, GetDirectEventBusOptions("get_apikeys_queue", UserExchange, "get_apikeys") },
        { DeleteApiKey, GetDirectEventBusOptions("delete_apikey_queue", UserExchange, "delete_apikey") },
        { UpdateApiKey, GetDirectEventBusOptions("update_apikey_queue", UserExchange, "update_apikey") },

        { AddResetToken, GetDirectEventBusOptions("add_reset_tokens_queue", UserExchange, "add_reset_tokens") },
        { GetResetToken, GetDirectEventBusOptions("get_reset_tokens_queue", UserExchange, "get_reset_tokens") },
        { DeleteResetToken, GetDirectEventBusOptions("delete_reset_tokens_queue", UserExchange, "delete_reset_tokens") },

        { AddRefreshToken, GetDirectEventBusOptions("add_refresh_tokens_queue", UserExchange, "add_refresh_tokens") },
        { GetRefreshToken, GetDirectEventBusOptions("get_refresh_tokens_queue", UserExchange, "get_refresh_tokens") },
        { UpdateRefreshToken, GetDirectEventBusOptions("update_refresh_tokens_queue", UserExchange, "update_refresh_tokens") },
        { DeleteRefreshToken, GetDirectEventBusOptions("delete_refresh_tokens_queue", UserExchange, "delete_refresh_tokens") }
    };
}
