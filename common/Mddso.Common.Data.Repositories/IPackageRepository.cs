using System.Linq.Expressions;
using Mddso.Common.Data.Entities;
using Mddso.Common.Models.Packages;

namespace Mddso.Common.Data.Repositories;

/// <summary>
/// Reads and writes packages and their labels.
/// </summary>
public interface IPackageRepository
{
    Task<Package?> GetPackageById(string id, CancellationToken cancellationToken = default);

    Task<Package?> GetPackageByUid(string uid, CancellationToken cancellationToken = default);

    Task<List<Package>> GetFilteredPackages(Expression<Func<Package, bool>> predicate, CancellationToken cancellationToken = default);

    /// <summary>
    /// Inserts the package, or overwrites the stored one with the same id.
    /// </summary>
    Task CreatePackage(Package package, CancellationToken cancellationToken = default);

    Task<bool> DeletePackageById(string id, CancellationToken cancellationToken = default);

    /// <summary>
    /// Drops the scan from every package's repositories and deletes packages no scan references any more.
    /// </summary>
    Task CleanupPackagesForDeletedScan(string scanId, CancellationToken cancellationToken = default);

    Task<List<PackageLabel>> GetPackageLabels(string packageId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Adds the label, replacing a label with the same key.
    /// </summary>
    Task AddPackageLabel(string packageId, PackageLabel label, CancellationToken cancellationToken = default);

    Task UpdatePackageLabel(string packageId, string labelKey, string? newValue, string? valueType, CancellationToken cancellationToken = default);

    Task DeletePackageLabel(string packageId, string labelKey, CancellationToken cancellationToken = default);

    /// <summary>
    /// Packages with a label of this key and, when given, this value.
    /// </summary>
    Task<List<Package>> SearchPackagesByLabel(string key, string? value, CancellationToken cancellationToken = default);

    /// <summary>
    /// The labels of each stored package version among the keys; keys with no stored package are absent.
    /// </summary>
    Task<IReadOnlyDictionary<PackageKey, List<PackageLabel>>> GetLabelsByEcosystemNameVersion(
        IReadOnlyCollection<PackageKey> keys, CancellationToken cancellationToken = default);
}
