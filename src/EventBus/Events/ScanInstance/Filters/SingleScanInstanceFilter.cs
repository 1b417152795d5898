/*
 * Identifies one scan instance; required makes every initializer set ScanInstanceId.
 */
namespace Jalridex.Mddso.Api.EventBus.Events.ScanInstance.Filters;

[Serializable]
public sealed record SingleScanInstanceFilter
{
    public required string ScanInstanceId { get; init; }
}
