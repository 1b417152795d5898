/*
 * Maps storage event names to message-bus options on the "storages" exchange; GetOptions looks a
 * name up in the private dictionary, which GetDirectEventBusOptions fills with "direct" entries.
 */
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.EventBus.Events.Storage;

internal static class StorageEvents
{
    public const string AddStorageEvent = "AddStorageEvent";
    public const string UpdateStorageEvent = "UpdateStorageEvent";
    public const string DeleteStorageEvent = "DeleteStorageEvent";
    public const string StorageDbQueryEvent = "StorageDbQueryEvent";

    /// <summary>
    /// Unknown names throw KeyNotFoundException; for example, UpdateStorageEvent yields queue
    /// "update_storage_queue", exchange "storages", type "direct" and routing key "update_storage".
    /// </summary>
    public static EventBusOptions GetOptions(string key) => Options[key];

    private static EventBusOptions GetDirectEventBusOptions(
        string queueName,
        string exchange,
        string routingKey)
    {
        return new EventBusOptions(queueName, exchange, "direct", routingKey);
    }

    /// <summary>
    /// For add, update and delete, the key strings equal the names of the message classes in
    /// StorageEventMessages.
    /// </summary>
    private static readonly Dictionary<string, EventBusOptions> Options = new()
    {
        {
            StorageEvents.AddStorageEvent,
            GetDirectEventBusOptions("add_storage_queue", "storages", "add_storage")
        },
        {
            StorageEvents.UpdateStorageEvent,
            GetDirectEventBusOptions("update_storage_queue", "storages", "update_storage")
        },
        {
            StorageEvents.DeleteStorageEvent,
            GetDirectEventBusOptions("delete_storage_queue", "storages", "delete_storage")
        },
        {
            StorageEvents.StorageDbQueryEvent,
            GetDirectEventBusOptions("storage_db_query_queue", "storages", "storage_db_query")
        },
    };
}
