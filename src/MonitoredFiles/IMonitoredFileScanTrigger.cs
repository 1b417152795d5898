/*
 * Declares how a scan starts for a read-only list of monitored files, a display name and a user,
 * returning a string.
 */
namespace Jalridex.Mddso.Api.MonitoredFiles;

using jalridex.mdss.eventbus.common;

public interface IMonitoredFileScanTrigger
{
    Task<string> TriggerScan(IReadOnlyList<MonitoredFile> monitoredFiles,
                             string displayName,
                             UserInfo userInfo,
                             CancellationToken cancellationToken = default);
}
