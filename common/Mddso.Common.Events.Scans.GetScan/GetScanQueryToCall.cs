namespace Mddso.Common.Events.Scans.GetScan;

/// <summary>
/// Which query the workflow manager runs for GetScanEvent.
/// </summary>
public enum GetScanQueryToCall
{
    SimpleGetAll = 0,
    ScansEntity = 1,
    GetScanQueries = 2
}
