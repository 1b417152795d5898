/*
 * Filter for scan configurations holding one optional scan pool id.
 */
namespace Jalridex.Mddso.Api.EventBus.Events.ScanInstance.Filters;

[Serializable]
public sealed class MultipleScanConfigurationsFilter
{
    public string? ScanPoolId { get; init; }
}
