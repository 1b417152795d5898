/*
 * Loads a stored core scan result by id and enriches it before returning it. DLP hits get
 * per-category counts and per-hit positions, and SBOM packages get labels from the package
 * repository. Both projections change the loaded object in place, DLP first and then SBOM, and
 * that same object is returned. A missing result yields NotFound with a message, and no projection
 * runs.
 */
using Mddso.Common.Data.Repositories;
using Mddso.Common.Models;
using Mddso.Common.Models.Packages;
using Jalridex.Mddso.Api.Helpers;

namespace Jalridex.Mddso.Api.Mediator.Files.GetCoreResult;


internal class GetFileCoreResultHandler : IRequestHandler<GetFileCoreResultQuery, GetFileCoreResultResponse>{
    private IFileAdvancedRepository _advancedRepository;
    private IPackageRepository _packageRepository;

    public GetFileCoreResultHandler(IFileAdvancedRepository advancedRepository, IPackageRepository packageRepository)
    {
        _advancedRepository = advancedRepository;
        _packageRepository = packageRepository;
    }

    public async Task<GetFileCoreResultResponse> Handle(GetFileCoreResultQuery request, CancellationToken cancellationToken)
    {
        var coreResult = await _advancedRepository.GetFileScanResult(request.ScanResultId, cancellationToken);
        if (coreResult == null)
        {
            return new GetFileCoreResultResponse
            {
                Result = HandlerResponse.ResultType.NotFound,
                ResponseMessage = "Core scan result not found for FileId: " + request.ScanResultId
            };
        }

        ProjectDlp(coreResult);

        await ProjectSbomLabels(coreResult, cancellationToken);

        return new GetFileCoreResultResponse
        {
            CoreScanResult = coreResult,
            Result = HandlerResponse.ResultType.Success
        };
    }

    // Mutates coreResult in place:
    // 1) DlpInfo.CategoryCounts bucketed from hits
    // 2) per-hit Line/Column parsed from Location, RedactionStatus populated
    // Counts are overwritten, not accumulated.
    private static void ProjectDlp(CoreScanResultRest coreResult)
    {
        if (coreResult.DlpInfo == null)
        {
            return;
        }

        // Counts are built before the Hits null check because Build accepts a null dictionary, so
        // a DlpInfo with no hits still gets a CategoryCounts object.
        coreResult.DlpInfo.CategoryCounts = DlpCategoryMapper.Build(coreResult.DlpInfo.Hits);

        if (coreResult.DlpInfo.Hits == null)
        {
            return;
        }

        foreach (var dlpInfoHit in coreResult.DlpInfo.Hits.Values)
        {
            // Entries with no hit list are skipped; a null HitEntry inside a list would make
            // Project throw ArgumentNullException.
            if (dlpInfoHit?.Hits == null)
            {
                continue;
            }

            foreach (var hit in dlpInfoHit.Hits)
            {
                HitEntryProjector.Project(hit);
            }
        }
    }

    // Labels are looked up by (ecosystem, name, version) via GetLabelsByEcosystemNameVersion.
    // Mutates SourceCodePackage.Labels and ContainerPackage.Labels in place;
    // empty list when no labels match.
    private async Task ProjectSbomLabels(CoreScanResultRest coreResult, CancellationToken cancellationToken)
    {
        // A missing SBOM section at any level becomes an empty list, and a step with null Packages
        // contributes nothing.
        var sourcePackages = coreResult.SbomInfo?.OverviewReport?.Packages
            ?? new List<SourceCodePackage>();
        var containerPackages = coreResult.SbomInfo?.OverviewReport?.Steps?
            .SelectMany(step => step.Packages ?? new List<ContainerPackage>())
            .ToList()
            ?? new List<ContainerPackage>();

        // Skips the repository call entirely when there are no packages of either kind.
        if (sourcePackages.Count == 0 && containerPackages.Count == 0)
        {
            return;
        }

        // Keys from both package kinds are merged and de-duplicated by PackageKey equality, so the
        // repository receives each (ecosystem, name, version) only once.
        var keys = sourcePackages
            .Select(p => new PackageKey(p.Ecosystem, p.PackageName, p.PackageVersion))
            .Concat(containerPackages
                .Select(p => new PackageKey(p.Ecosystem, p.PackageName, p.PackageVersion)))
            .Distinct()
            .ToList();

        var lookup = await _packageRepository.GetLabelsByEcosystemNameVersion(keys, cancellationToken);

        // Every package gets a Labels list, even when the lookup has no entry for it. Packages
        // that share a key receive the same list instance from the lookup.
        foreach (var p in sourcePackages)
        {
            p.Labels = ResolveLabels(lookup, p.Ecosystem, p.PackageName, p.PackageVersion);
        }
        foreach (var p in containerPackages)
        {
            p.Labels = ResolveLabels(lookup, p.Ecosystem, p.PackageName, p.PackageVersion);
        }
    }

    /// <summary>
    /// Returns a new empty list on a miss, so no projected package ends with null Labels.
    /// </summary>
    private static List<PackageLabel> ResolveLabels(
        IReadOnlyDictionary<PackageKey, List<PackageLabel>> lookup,
        string ecosystem,
        string name,
        string version)
    {
        return lookup.TryGetValue(new PackageKey(ecosystem, name, version), out var labels)
            ? labels
            : new List<PackageLabel>();
    }
}
