namespace Jalridex.Mddso.Api.EventBus.Events.ScanSchedule;

/// <summary>
/// Enum indicating which query to call for retrieving scheduled scans.
/// </summary>
internal enum GetScheduledScanQueryToCall
{
    /// <summary>
    /// GetById is zero, so an unset value of this type selects it.
    /// </summary>
    GetById = 0,
    GetByEventFilter = 1
}
