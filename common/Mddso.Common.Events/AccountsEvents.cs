using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events;

// Note: DO NOT DELETE OR CHANGE ANY VALUES OF THESE ENTRIES
// New entries can be added to the end of the list
/// <summary>
/// Routes of the accounts service (exchange "accounts").
/// </summary>
public static class AccountsEvents
{
    private const string AccountsExchange = "accounts";

    public const string AddAccount = "AddAccountEvent";
    public const string UpdateAccount = "UpdateAccountEvent";
    public const string DeleteAccount = "DeleteAccountEvent";
    public const string AccountDbQuery = "AccountDbQueryEvent";
    public const string EnumerateAccountAvailableStorageUnits = "EnumerateAccountAvailableStorageUnitsRequestEvent";

    private static readonly Dictionary<string, EventBusOptions> Options = new()
    {
        { AddAccount, GetDirectEventBusOptions("add_account_queue", AccountsExchange, "add_account") },
        { UpdateAccount, GetDirectEventBusOptions("update_account_queue", AccountsExchange, "update_account") },
        { DeleteAccount, GetDirectEventBusOptions("delete_account_queue", AccountsExchange, "delete_account") },
        { AccountDbQuery, GetDirectEventBusOptions("account_db_query_queue", AccountsExchange, "account_db_query") },
        {
            EnumerateAccountAvailableStorageUnits, GetDirectEventBusOptions(
                "enumerate_account_available_storage_units_queue",
                AccountsExchange,
                "enumerate_account_available_storage_units")
        }
    };

    private static EventBusOptions GetDirectEventBusOptions(string queueName, string exchange, string routingKey)
    {
        return new EventBusOptions(queueName, exchange, "direct", routingKey);
    }

    /// <summary>
    /// An unknown key throws KeyNotFoundException.
    /// </summary>
    public static EventBusOptions GetOptions(string key)
    {
        return Options[key];
    }
}
