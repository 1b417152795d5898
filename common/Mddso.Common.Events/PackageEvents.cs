/*
 * Maps each package event name to its bus route: its own queue, the shared "packages" exchange,
 * the "direct" exchange type and a routing key. Callers pass one of the public name constants to
 * GetOptions, which looks the route up in a static dictionary that is built once. Every queue name
 * is the routing key plus "_queue".
 */
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events;

// Note: DO NOT DELETE OR CHANGE ANY VALUES OF THESE ENTRIES
// New entries can be added to the end of the list
/// <summary>
/// Routes of the package RPCs (exchange "packages"), keyed by the event type's name.
/// </summary>
public static class PackageEvents
{
    /// <summary>
    /// All nine routes share this exchange, so changing it moves every package route at once.
    /// </summary>
    private const string PackagesExchange = "packages";

    /// <summary>
    /// Each constant is a key for GetOptions; for example, GetOptions(CreatePackage) yields queue
    /// create_package_queue with routing key create_package.
    /// </summary>
    public const string CreatePackage = "CreatePackageEvent";
    public const string UpdatePackage = "UpdatePackageEvent";
    public const string DeletePackage = "DeletePackageEvent";
    public const string DeletePackageReference = "DeletePackageReferenceEvent";
    public const string ProcessPackages = "ProcessPackagesEvent";
    public const string ProcessPackage = "ProcessPackageEvent";
    public const string GetPackageById = "GetPackageByIdEvent";
    public const string GetFilteredPackages = "GetFilteredPackagesEvent";
    public const string GetPackageCves = "GetPackageCvesEvent";

    /// <summary>
    /// The collection initializer calls Add, so a duplicate key throws while the type initializes
    /// and makes every route unreachable.
    /// </summary>
    private static readonly Dictionary<string, EventBusOptions> Options = new()
    {
        { CreatePackage, GetDirectEventBusOptions("create_package_queue", PackagesExchange, "create_package") },
        { UpdatePackage, GetDirectEventBusOptions("update_package_queue", PackagesExchange, "update_package") },
        { DeletePackage, GetDirectEventBusOptions("delete_package_queue", PackagesExchange, "delete_package") },
        {
            DeletePackageReference,
            GetDirectEventBusOptions("delete_package_reference_queue", PackagesExchange, "delete_package_reference")
        },
        { ProcessPackages, GetDirectEventBusOptions("process_packages_queue", PackagesExchange, "process_packages") },
        { ProcessPackage, GetDirectEventBusOptions("process_package_queue", PackagesExchange, "process_package") },
        { GetPackageById, GetDirectEventBusOptions("get_package_by_id_queue", PackagesExchange, "get_package_by_id") },
        {
            GetFilteredPackages,
            GetDirectEventBusOptions("get_filtered_packages_queue", PackagesExchange, "get_filtered_packages")
        },
        { GetPackageCves, GetDirectEventBusOptions("get_package_cves_queue", PackagesExchange, "get_package_cves") }
    };

    private static EventBusOptions GetDirectEventBusOptions(string queueName, string exchange, string routingKey)
    {
        // The exchange type is fixed to "direct", so routing depends on an exact routing-key
        // match.
        return new EventBusOptions(queueName, exchange, "direct", routingKey);
    }

    /// <summary>
    /// An unknown key throws KeyNotFoundException.
    /// </summary>
    public static EventBusOptions GetOptions(string key)
    {
        // A new name constant that has no matching Options entry fails here at runtime, not at
        // compile time.
        return Options[key];
    }
}
