/*
 * Compares two lists of CVE ids: ids found only in the current list are new, and ids found only in
 * the previous list are resolved.
 */
namespace Jalridex.Mddso.Api.MonitoredFiles;

public sealed record ScanCveDelta(IReadOnlyList<string> NewCves, IReadOnlyList<string> ResolvedCves);

public class ScanComparisonService : IScanComparisonService
{
    public ScanCveDelta Diff(IEnumerable<string> previousCveIds, IEnumerable<string> currentCveIds)
    {
        // Null counts as empty, and matching ignores case, so cve-1 and CVE-1 are one id.
        var previous = new HashSet<string>(previousCveIds ?? [], StringComparer.OrdinalIgnoreCase);
        var current = new HashSet<string>(currentCveIds ?? [], StringComparer.OrdinalIgnoreCase);

        var newCves = current.Where(cve => !previous.Contains(cve)).ToList();
        var resolved = previous.Where(cve => !current.Contains(cve)).ToList();

        return new ScanCveDelta(newCves, resolved);
    }
}
