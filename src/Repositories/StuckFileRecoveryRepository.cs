/*
 * Finds files left in progress by scans that have run too long, then repairs them or lists them,
 * using raw PostgreSQL through a fresh EF Core context on each call. GetStuckRunningScanIds
 * supplies the scan ids that the three file methods take. Each file method applies the same
 * stuck-file predicate and splits the matches by whether the file's matching remediation actions
 * have all reached a decision. RepairStuckFiles updates the decided files in one statement, while
 * the two Get methods only list the decided and undecided groups.
 */
using Microsoft.EntityFrameworkCore;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using jalridex.mdss.core.infrastructure;
using Npgsql;

namespace Jalridex.Mddso.Api.Repositories;

public sealed class StuckFileRecoveryRepository : IStuckFileRecoveryRepository
{
    private IDbContextFactory<CommonDbContext> contextFactory;

    /// <summary>
    /// Only non-real-time scans in the running state whose start is older than the threshold
    /// qualify. With a 2-hour threshold, a scan started 3 hours ago is returned and one started 1
    /// hour ago is not. The column is aliased Value because SqlQueryRaw over a scalar type reads
    /// that column name.
    /// </summary>
    internal const string StuckRunningScanIdsSql =
        """
        SELECT s."Id" AS "Value"
        FROM scans s
        WHERE s."ScanningState" = @runningState
          AND s."RealTimeIsEnabled" = false
          AND s."StartTime" < now() - @scanRunningThreshold
        """;

    /// <summary>
    /// A file counts as stuck only when it is still in progress, has a completion time later than
    /// '-infinity', has not been updated within the quiet period and belongs to one of the given
    /// scans. An empty scanIds array makes ANY match nothing.
    /// </summary>
    private const string StuckFilePredicateSql =
        """
        f."ProcessingState" = @inProgressState
          AND f."ScanCompletedTime" > '-infinity'
          AND f."LastUpdated" < now() - @fileQuietPeriod
          AND f."ScanId" = ANY(@scanIds)
        """;

    /// <summary>
    /// Matching on both the file id and the completion time ignores actions recorded against any
    /// other completion time of the same file.
    /// </summary>
    private const string FileActionsJoinSql =
        """
        e."FileId" = f."Id" AND e."FileScanCompletedTime" = f."ScanCompletedTime"
        """;

    /// <summary>
    /// True when the file has at least one matching action and none of them is in the not-applied
    /// state. A file with no matching actions at all counts as undecided.
    /// </summary>
    private const string HasTerminalRemediationDecisionSql =
        $"""
        (EXISTS (
            SELECT 1 FROM object_remediation_actions e
            WHERE {FileActionsJoinSql})
          AND NOT EXISTS (
            SELECT 1 FROM object_remediation_actions e
            WHERE {FileActionsJoinSql}
              AND e."ObjectActionState" = @notAppliedActionState))
        """;

    internal const string RepairableStuckFilesSql =
        $"""
        SELECT f."Id", f."ScanId"
        FROM files f
        WHERE {StuckFilePredicateSql}
          AND {HasTerminalRemediationDecisionSql}
        """;

    /// <summary>
    /// A file with any errored action becomes failed remediation, and every other decided file
    /// becomes available. LastUpdated is reset, so a repaired row no longer passes the quiet-period
    /// test.
    /// </summary>
    internal const string RepairStuckFilesSql =
        $"""
        UPDATE files f
        SET "ProcessingState" = CASE
                WHEN EXISTS (
                    SELECT 1 FROM object_remediation_actions e
                    WHERE {FileActionsJoinSql}
                      AND e."ObjectActionState" = @errorActionState)
                THEN @failedRemediationState
                ELSE @availableState
            END,
            "LastUpdated" = now()
        WHERE {StuckFilePredicateSql}
          AND {HasTerminalRemediationDecisionSql}
        """;

    /// <summary>
    /// Negating the decision test selects the stuck files that the repair statement leaves
    /// untouched.
    /// </summary>
    internal const string UnrepairableStuckFilesSql =
        $"""
        SELECT f."Id", f."ScanId"
        FROM files f
        WHERE {StuckFilePredicateSql}
          AND NOT {HasTerminalRemediationDecisionSql}
        """;

    public StuckFileRecoveryRepository(IDbContextFactory<CommonDbContext> contextFactory)
    {
        this.contextFactory = contextFactory;
    }

    public async Task<List<string>> GetStuckRunningScanIds(
        TimeSpan scanRunningThreshold,
        CancellationToken cancellationToken)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);

        return await context.Database.SqlQueryRaw<string>(
                StuckRunningScanIdsSql,
                Param("runningState", (int) ScanningState.Running),
                Param("scanRunningThreshold", scanRunningThreshold))
            .ToListAsync(cancellationToken);
    }

    public async Task<List<StuckFileProjection>> GetRepairableStuckFiles(
        IReadOnlyList<string> scanIds,
        TimeSpan fileQuietPeriod,
        CancellationToken cancellationToken)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);

        return await context.Database.SqlQueryRaw<StuckFileProjection>(
                RepairableStuckFilesSql,
                StuckFileQueryParams(scanIds, fileQuietPeriod))
            .ToListAsync(cancellationToken);
    }

    public async Task<int> RepairStuckFiles(
        IReadOnlyList<string> scanIds,
        TimeSpan fileQuietPeriod,
        CancellationToken cancellationToken)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);

        // The shared list already carries notAppliedActionState for the decision fragment. The
        // repair adds the three states its CASE needs, and the call returns the number of rows
        // updated.
        object[] parameters =
        [
            ..StuckFileQueryParams(scanIds, fileQuietPeriod),
            Param("errorActionState", (int) ObjectRemediationAction.Error.State),
            Param("failedRemediationState", (int) FileProcessingState.FailedRemediation),
            Param("availableState", (int) FileProcessingState.Available)
        ];

        return await context.Database.ExecuteSqlRawAsync(RepairStuckFilesSql, parameters, cancellationToken);
    }

    public async Task<List<StuckFileProjection>> GetUnrepairableStuckFiles(
        IReadOnlyList<string> scanIds,
        TimeSpan fileQuietPeriod,
        CancellationToken cancellationToken)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);

        return await context.Database.SqlQueryRaw<StuckFileProjection>(
                UnrepairableStuckFilesSql,
                StuckFileQueryParams(scanIds, fileQuietPeriod))
            .ToListAsync(cancellationToken);
    }

    private static object[] StuckFileQueryParams(IReadOnlyList<string> scanIds, TimeSpan fileQuietPeriod) =>
    [
        Param("inProgressState", (int) FileProcessingState.InProgress),
        Param("fileQuietPeriod", fileQuietPeriod),
        Param("scanIds", scanIds.ToArray()),
        Param("notAppliedActionState", (int) ObjectRemediationAction.OpNotApplied.State)
    ];

    private static NpgsqlParameter Param(string name, object value) => new(name, value);
}
