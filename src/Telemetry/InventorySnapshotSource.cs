/*
 * Builds a telemetry inventory snapshot in two sequential steps. It first lists storages and turns
 * each one kept into a connection entry with its protocol category and repository count, then
 * counts scans in the running state. Both counting helpers catch every exception, log a warning
 * and report 0, so one failing repository or scan query still yields a snapshot. A failure while
 * listing storages is not caught and propagates out of Gather.
 */
using Microsoft.Extensions.Logging;
using Mddso.Common.Data.Projections;
using Mddso.Common.Data.Repositories;
using Mddso.Common.Extensions;
using Mddso.Common.Models;
using Mddso.Common.Services.Classes;
using Mddso.Common.Telemetry;
using Jalridex.Mddso.Api.Extensions;
using Jalridex.Mddso.Api.Helpers.Services;
using jalridex.mdss.core.infrastructure;

namespace Jalridex.Mddso.Api.Telemetry;

/// <summary>
/// Gathers the installation inventory: connections (with their protocol category and a
/// repository count each) and the number of currently running scans.
/// </summary>
public sealed class InventorySnapshotSource : IInventorySnapshotSource
{
    private readonly IServiceScopeFactory _scopeFactory;
    private readonly ILogger<InventorySnapshotSource> _logger;

    public InventorySnapshotSource(IServiceScopeFactory scopeFactory, ILogger<InventorySnapshotSource> logger)
    {
        _scopeFactory = scopeFactory;
        _logger = logger;
    }

    /// <summary>
    /// Gathers the snapshot fresh. The helpers are resolved from a per-call scope that is
    /// disposed once the snapshot is built; only the result is returned.
    /// </summary>
    public async Task<InventorySnapshot> Gather(CancellationToken cancellationToken)
    {
        // await using disposes the scope only after the method completes, so the scoped helpers
        // stay alive across both awaited gathering steps.
        await using var scope = _scopeFactory.CreateAsyncScope();
        var provider = scope.ServiceProvider;

        var connections = await GatherConnections(
            provider.GetRequiredService<IStorageClient>(),
            provider.GetRequiredService<IServiceContentHelper>(),
            cancellationToken);

        // Runs only after every connection has been counted, because the two steps are awaited in
        // sequence rather than in parallel.
        var activeScans = await CountActiveScans(provider.GetRequiredService<IScanAdvancedRepository>(),
            cancellationToken);

        return new InventorySnapshot
        {
            Connections = connections,
            ActiveScans = activeScans
        };
    }

    private async Task<IReadOnlyList<ConnectionInventory>> GatherConnections(
        IStorageClient storageClient,
        IServiceContentHelper serviceContentHelper,
        CancellationToken cancellationToken)
    {
        var storages = await storageClient.GetStoragesInfo(cancellationToken);
        // A null storage list gives an empty connection list instead of an error, and the scan
        // count is still gathered.
        if (storages == null)
        {
            return Array.Empty<ConnectionInventory>();
        }

        var result = new List<ConnectionInventory>();
        // OfType keeps only NewStorage entries, so other storage info types and null elements are
        // skipped without notice.
        foreach (var storage in storages.OfType<NewStorage>())
        {
            // The storage named "DefaultStorage" is left out of the inventory by an exact,
            // case-sensitive name match.
            if (storage.Name == "DefaultStorage")
            {
                continue;
            }

            // The category is the enum name of the protocol type's category, stored as a string.
            var category = storage.StorageType.ProtocolType.GetCategory().ToString();
            // Repositories are counted one connection at a time, in storage order, with each call
            // awaited before the next.
            var repositoryCount = await CountRepositories(serviceContentHelper, storage, cancellationToken);

            result.Add(new ConnectionInventory
            {
                ConnectionId = storage.Id,
                Category = category,
                RepositoryCount = repositoryCount
            });
        }

        return result;
    }

    /// <summary>
    /// Counts the repositories of a connection through the "all repositories" listing, using
    /// <c>ServiceContent.TotalRepositories</c>. A failure is logged and counted as 0.
    /// </summary>
    private async Task<int> CountRepositories(IServiceContentHelper serviceContentHelper, NewStorage storage,
        CancellationToken cancellationToken)
    {
        try
        {
            var content = await serviceContentHelper.Get(storage.ToStorageMessage(), "all repositories",
                cancellationToken: cancellationToken);
            return content.TotalRepositories;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex,
                "Telemetry inventory: failed to count repositories for connection {ConnectionId}", storage.Id);
            return 0;
        }
    }

    private async Task<int> CountActiveScans(IScanAdvancedRepository scanRepository, CancellationToken cancellationToken)
    {
        try
        {
            // Only scans whose ScanningState is RUNNING are counted; scans in every other state
            // are excluded.
            var result = await scanRepository.CountByCustomFilters(
                s => s.ScanningState == ScanningState.RUNNING, cancellationToken);
            return result;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Telemetry inventory: failed to count active scans");
            return 0;
        }
    }
}
