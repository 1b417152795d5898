/*
 * Request messages for scan pool operations: add, update and delete extend
 * EventBusInternalLogMessage, while the two queries extend EventBusInternalMessage.
 */
using Jalridex.Mddso.Api.Dtos.ScanPool;
using jalridex.mdss.eventbus.common;
using Jalridex.Mddso.Api.EventBus.Events.ScanPool.Filters;

namespace Jalridex.Mddso.Api.EventBus.Events.ScanPool;

[Serializable]
sealed internal class AddScanPoolEvent : EventBusInternalLogMessage
{
    public required AddScanPoolDto ScanPool { get; init; }
}

[Serializable]
sealed internal class UpdateScanPoolEvent : EventBusInternalLogMessage
{
    /// <summary>
    /// The required modifier forces every object initializer to set both the target id and the new
    /// values.
    /// </summary>
    public required string ScanPoolId { get; init; }
    public required UpdateScanPoolDto ScanPool { get; init; }
}

[Serializable]
sealed internal class DeleteScanPoolEvent : EventBusInternalLogMessage
{
    public required string ScanPoolId { get; init; }
}

[Serializable]
sealed internal class GetSingleScanPoolEvent : EventBusInternalMessage
{
    public required SingleScanPoolFilter SingleScanPoolFilter { get; init; }
}

[Serializable]
sealed internal class GetMultipleScanPoolsEvent : EventBusInternalMessage
{
    /// <summary>
    /// Carries no data of its own, so unlike GetSingleScanPoolEvent this request sends no filter.
    /// </summary>
    public GetMultipleScanPoolsEvent()
    {
    }
}
