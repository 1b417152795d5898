/*
 * Declares a diff of previous versus current CVE ids into a ScanCveDelta.
 */
namespace Jalridex.Mddso.Api.MonitoredFiles;

public interface IScanComparisonService
{
    ScanCveDelta Diff(IEnumerable<string> previousCveIds, IEnumerable<string> currentCveIds);
}
