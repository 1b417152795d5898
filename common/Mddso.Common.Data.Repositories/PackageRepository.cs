/*
 * Stores package rows through EF Core, and each call opens its own context from the factory. Scan
 * results enter through CreatePackage, which inserts a new row, overwrites a stored one, or folds
 * the package into the stored one via MergeInto. It retries once after a lost insert race.
 * CleanupPackagesForDeletedScan removes a scan's id from the jsonb repository references in SQL
 * and deletes packages that no other scan keeps. Label edits share ChangeLabels, which loads a
 * tracked package, changes its label list in place and saves. GetLabelsByEcosystemNameVersion
 * fetches labels for many PackageKeys in one query.
 */
using System.Linq.Expressions;
using Mddso.Common.Data.Contexts;
using Mddso.Common.Data.Entities;
using Mddso.Common.Models.Packages;
using Microsoft.EntityFrameworkCore;

namespace Mddso.Common.Data.Repositories;

/// <summary>
/// EF Core implementation of IPackageRepository.
/// </summary>
public sealed class PackageRepository(IDbContextFactory<CommonDbContext> contextFactory) : IPackageRepository
{
    public async Task<Package?> GetPackageById(string id, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        // Read without tracking, so the returned entity is detached from the context, which is
        // disposed on return.
        return await context.Packages.AsNoTracking().FirstOrDefaultAsync(p => p.Id == id, cancellationToken);
    }

    public async Task<Package?> GetPackageByUid(string uid, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        // When several rows share a Uid, the query sets no order, so which one is returned is
        // undefined.
        return await context.Packages.AsNoTracking().FirstOrDefaultAsync(p => p.Uid == uid, cancellationToken);
    }

    public async Task<List<Package>> GetFilteredPackages(Expression<Func<Package, bool>> predicate, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        // The predicate is translated to SQL by EF Core, so it may only use expressions the
        // provider can translate.
        return await context.Packages.AsNoTracking().Where(predicate).ToListAsync(cancellationToken);
    }

    public async Task CreatePackage(Package package, CancellationToken cancellationToken = default)
    {
        // A null or empty Id gets a new Guid in "N" format (32 hex digits, no hyphens). It is
        // written onto the caller's object, so a retry reuses the same Id.
        if (string.IsNullOrEmpty(package.Id))
            package.Id = Guid.NewGuid().ToString("N");

        // Two scans (or two files of one scan) may save the same package at once: a lost insert race
        // is retried once, which then finds the stored row and merges into it.
        for (var attempt = 0; ; attempt++)
        {
            // Each attempt gets a fresh context, because the context of a failed SaveChanges still
            // tracks the entity that failed.
            await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
            package.LastUpdated = DateTime.UtcNow;
            // Only a package with MergeWithStored set is merged. Otherwise an existing row is
            // overwritten with the incoming values by the branch below.
            var stored = package.MergeWithStored
                ? await context.Packages.AsNoTracking().FirstOrDefaultAsync(p => p.Id == package.Id, cancellationToken)
                : null;

            if (stored != null)
            {
                // MergeInto edits the detached stored copy. Update then attaches it as modified,
                // so all of its values are written back.
                MergeInto(stored, package);
                context.Packages.Update(stored);
            }
            else if (await context.Packages.AnyAsync(p => p.Id == package.Id, cancellationToken))
            {
                // The row exists but no merge was asked for, so every mapped value of the incoming
                // package replaces the stored one.
                context.Packages.Update(package);
            }
            else
            {
                // If another writer inserts the same Id between the check above and the save,
                // SaveChanges throws DbUpdateException.
                context.Packages.Add(package);
            }

            // Only the first attempt of a merging insert is retried. On the second pass the read
            // finds the row the other writer stored and merges into it. A second failure, or a
            // failure on any other path, propagates.
            try
            {
                await context.SaveChangesAsync(cancellationToken);
                return;
            }
            catch (DbUpdateException) when (attempt == 0 && package.MergeWithStored && stored == null)
            {
            }
        }
    }

    /// <summary>
    /// Folds a package found by a scan into the stored one: the scan's facts (licences, vulnerabilities,
    /// dependencies, latest version, ...) replace the stored ones, repository references are combined by
    /// (connection, repository, reference) with their scan ids joined, hashes are joined, and the stored
    /// labels and creation time are kept.
    /// </summary>
    private static void MergeInto(Package stored, Package found)
    {
        // Nullable facts use found ?? stored, so a value the scan did not report keeps the stored
        // one. Name, Version and Ecosystem are always taken from the scan.
        stored.Uid = found.Uid ?? stored.Uid;
        stored.Name = found.Name;
        stored.Version = found.Version;
        stored.Ecosystem = found.Ecosystem;
        stored.Group = found.Group ?? stored.Group;
        stored.PackageType = found.PackageType ?? stored.PackageType;
        stored.Description = found.Description ?? stored.Description;
        stored.UpToDate = found.UpToDate ?? stored.UpToDate;
        stored.UpdateFrequency = found.UpdateFrequency ?? stored.UpdateFrequency;
        stored.Structured = found.Structured ?? stored.Structured;
        stored.SupplierName = found.SupplierName ?? stored.SupplierName;
        stored.Url = found.Url ?? stored.Url;
        stored.ReleaseDate = found.ReleaseDate ?? stored.ReleaseDate;
        stored.Archive = found.Archive ?? stored.Archive;
        stored.Executable = found.Executable ?? stored.Executable;
        stored.Licenses = found.Licenses ?? stored.Licenses;
        stored.Dependencies = found.Dependencies ?? stored.Dependencies;
        stored.Latest = found.Latest ?? stored.Latest;
        // Vulnerabilities are replaced even when the scan's list is null.
        stored.Vulnerabilities = found.Vulnerabilities;
        // This is the timestamp CreatePackage stamped on the incoming package just before the
        // merge.
        stored.LastUpdated = found.LastUpdated;

        // The stored hash list is extended in place. A hash counts as new unless a stored one has
        // the same Sha256 and FileName, so the same digest under another file name is added.
        var hashes = stored.Hashes ?? [];
        foreach (var hash in found.Hashes ?? [])
        {
            if (!hashes.Any(h => h.Sha256 == hash.Sha256 && h.FileName == hash.FileName))
                hashes.Add(hash);
        }
        stored.Hashes = hashes;

        // Works on copies of the stored references and assigns a new list at the end, rather than
        // editing the stored objects.
        var repositories = stored.Repositories.Select(Copy).ToList();
        foreach (var reference in found.Repositories)
        {
            // References are the same entry when Connection, Repository and Reference are all
            // equal.
            var match = repositories.FirstOrDefault(r => r.Connection == reference.Connection
                                                         && r.Repository == reference.Repository
                                                         && r.Reference == reference.Reference);
            if (match == null)
            {
                // The scan's reference is copied, so the stored package does not share objects or
                // ScanIds lists with the incoming one.
                repositories.Add(Copy(reference));
                continue;
            }

            // Scan ids are joined without duplicates, with the stored ones first: [a,b] and [b,c]
            // give [a,b,c].
            match.ScanIds = match.ScanIds.Concat(reference.ScanIds).Distinct().ToList();
            // Ids reported by the scan win, and a null one keeps the stored value.
            match.StorageId = reference.StorageId ?? match.StorageId;
            match.RepositoryId = reference.RepositoryId ?? match.RepositoryId;
            // Keeps whichever Scanned time is later.
            if (reference.Scanned > match.Scanned)
                match.Scanned = reference.Scanned;
        }
        stored.Repositories = repositories;
    }

    /// <summary>
    /// The ScanIds list is cloned, so later changes to one reference's list do not reach the other.
    /// </summary>
    private static RepositoryReference Copy(RepositoryReference reference) => new()
    {
        Connection = reference.Connection,
        Repository = reference.Repository,
        Reference = reference.Reference,
        StorageId = reference.StorageId,
        RepositoryId = reference.RepositoryId,
        ScanIds = [.. reference.ScanIds],
        Scanned = reference.Scanned
    };

    public async Task<bool> DeletePackageById(string id, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        // The delete runs as one SQL statement at once. The result is true when at least one row
        // was removed.
        return await context.Packages.Where(p => p.Id == id).ExecuteDeleteAsync(cancellationToken) > 0;
    }

    public async Task CleanupPackagesForDeletedScan(string scanId, CancellationToken cancellationToken = default)
    {
        // Done in SQL on the jsonb column: EF's change tracking fails when a scan-id list inside the JSON
        // repository collection gets shorter. A package is deleted when no repository keeps another scan.
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        // Both statements run in one transaction, so packages are never deleted without the others
        // being rewritten, or the reverse.
        await using var transaction = await context.Database.BeginTransactionAsync(cancellationToken);
        var now = DateTime.UtcNow;
        // The @> containment test selects packages where some reference's ScanIds holds this scan
        // id. Of those, only packages with no other scan id in any reference are deleted.
        await context.Database.ExecuteSqlInterpolatedAsync($"""
            DELETE FROM packages p
            WHERE p."Repositories" @> jsonb_build_array(jsonb_build_object('ScanIds', jsonb_build_array({scanId}::text)))
              AND NOT EXISTS (
                  SELECT 1 FROM jsonb_array_elements(p."Repositories") r, jsonb_array_elements_text(r->'ScanIds') s
                  WHERE s <> {scanId}::text)
            """, cancellationToken);
        // The delete above has already removed packages kept only by this scan. For each remaining
        // package this rebuilds Repositories: the id is dropped from each reference's ScanIds,
        // references with no other scan are dropped, and the original order is kept via
        // ORDINALITY. For scan s1, [{ScanIds:[s1,s2]},{ScanIds:[s1]}] becomes [{ScanIds:[s2]}].
        // COALESCE turns an empty aggregate into an empty array.
        await context.Database.ExecuteSqlInterpolatedAsync($"""
            UPDATE packages p
            SET "Repositories" = COALESCE((
                    SELECT jsonb_agg(jsonb_set(r, ARRAY['ScanIds'], (
                        SELECT jsonb_agg(s) FROM jsonb_array_elements(r->'ScanIds') s
                        WHERE s <> to_jsonb({scanId}::text))) ORDER BY o)
                    FROM jsonb_array_elements(p."Repositories") WITH ORDINALITY AS e(r, o)
                    WHERE EXISTS (SELECT 1 FROM jsonb_array_elements_text(r->'ScanIds') s WHERE s <> {scanId}::text)),
                '[]'::jsonb),
                "LastUpdated" = {now}
            WHERE p."Repositories" @> jsonb_build_array(jsonb_build_object('ScanIds', jsonb_build_array({scanId}::text)))
            """, cancellationToken);
        // If the transaction is disposed without this commit, both statements are rolled back.
        await transaction.CommitAsync(cancellationToken);
    }

    public async Task<List<PackageLabel>> GetPackageLabels(string packageId, CancellationToken cancellationToken = default)
    {
        var package = await GetPackageById(packageId, cancellationToken);
        // A missing package, or one whose Labels is null, gives an empty list rather than an
        // error.
        return package?.Labels ?? [];
    }

    public Task AddPackageLabel(string packageId, PackageLabel label, CancellationToken cancellationToken = default) =>
        ChangeLabels(packageId, labels =>
        {
            // Adding works as an upsert by key: labels with the same Key are removed first, then a
            // copy of the argument is stored.
            labels.RemoveAll(l => l.Key == label.Key);
            labels.Add(new PackageLabel { Key = label.Key, Value = label.Value, ValueType = label.ValueType });
        }, cancellationToken);

    public Task UpdatePackageLabel(string packageId, string labelKey, string? newValue, string? valueType, CancellationToken cancellationToken = default) =>
        ChangeLabels(packageId, labels =>
        {
            // Throws KeyNotFoundException when the package has no label with this key.
            var label = labels.FirstOrDefault(l => l.Key == labelKey)
                        ?? throw new KeyNotFoundException($"Package {packageId} has no label '{labelKey}'");
            // A null newValue clears the value, but a null valueType keeps the old type.
            label.Value = newValue;
            label.ValueType = valueType ?? label.ValueType;
        }, cancellationToken);

    public Task DeletePackageLabel(string packageId, string labelKey, CancellationToken cancellationToken = default) =>
        ChangeLabels(packageId, labels => labels.RemoveAll(l => l.Key == labelKey), cancellationToken);

    public async Task<List<Package>> SearchPackagesByLabel(string key, string? value, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        // A null value matches any label with this key.
        return await context.Packages.AsNoTracking()
            .Where(p => p.Labels.Any(l => l.Key == key && (value == null || l.Value == value)))
            .ToListAsync(cancellationToken);
    }

    public async Task<IReadOnlyDictionary<PackageKey, List<PackageLabel>>> GetLabelsByEcosystemNameVersion(
        IReadOnlyCollection<PackageKey> keys, CancellationToken cancellationToken = default)
    {
        var result = new Dictionary<PackageKey, List<PackageLabel>>();
        // Empty input returns an empty dictionary without opening a context.
        if (keys.Count == 0)
            return result;

        // Filters in SQL only by name. Ecosystem and version are checked in memory against a set
        // of PackageKey records, which compare by value.
        var names = keys.Select(k => k.Name).Distinct().ToList();
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        var candidates = await context.Packages.AsNoTracking()
            .Where(p => names.Contains(p.Name))
            .Select(p => new { p.Ecosystem, p.Name, p.Version, p.Labels })
            .ToListAsync(cancellationToken);

        var wanted = keys.ToHashSet();
        foreach (var candidate in candidates)
        {
            var key = new PackageKey(candidate.Ecosystem, candidate.Name, candidate.Version);
            if (!wanted.Contains(key))
                continue;
            // Several rows can share one key, and their labels are combined under it. Keys with no
            // stored row are absent from the result.
            if (!result.TryGetValue(key, out var labels))
                result[key] = labels = [];
            // A label whose Key is already in the list is skipped, so the first label seen for
            // each key wins.
            labels.AddRange(candidate.Labels.Where(l => labels.All(existing => existing.Key != l.Key)));
        }

        return result;
    }

    private async Task ChangeLabels(string packageId, Action<List<PackageLabel>> change, CancellationToken cancellationToken)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        // Loaded with tracking, so SaveChanges detects the in-place change to the label list. A
        // missing package throws KeyNotFoundException.
        var package = await context.Packages.FirstOrDefaultAsync(p => p.Id == packageId, cancellationToken)
                      ?? throw new KeyNotFoundException($"Package {packageId} not found");
        change(package.Labels);
        package.LastUpdated = DateTime.UtcNow;
        await context.SaveChangesAsync(cancellationToken);
    }
}
