/*
 * Declares stuck-scan recovery queries: find ids of scans running past a threshold, then, for
 * those ids and a file quiet period, list repairable files, repair them returning a count, or list
 * unrepairable ones. The returned List fits the IReadOnlyList parameters.
 */
namespace Jalridex.Mddso.Api.Repositories;

public interface IStuckFileRecoveryRepository
{
    Task<List<string>> GetStuckRunningScanIds(TimeSpan scanRunningThreshold, CancellationToken cancellationToken);

    Task<List<StuckFileProjection>> GetRepairableStuckFiles(
        IReadOnlyList<string> scanIds,
        TimeSpan fileQuietPeriod,
        CancellationToken cancellationToken);

    Task<int> RepairStuckFiles(
        IReadOnlyList<string> scanIds,
        TimeSpan fileQuietPeriod,
        CancellationToken cancellationToken);

    Task<List<StuckFileProjection>> GetUnrepairableStuckFiles(
        IReadOnlyList<string> scanIds,
        TimeSpan fileQuietPeriod,
        CancellationToken cancellationToken);
}
