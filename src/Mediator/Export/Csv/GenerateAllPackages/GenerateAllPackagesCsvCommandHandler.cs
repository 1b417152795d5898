/*
 * Builds a CSV of every stored package that belongs to at least one latest workflow scan. Handle
 * gathers the latest scan IDs, all packages and the global label keys, and turns the keys into an
 * Id-to-Name map. ExtractPackages then filters and converts the packages, and the CSV helper
 * writes the rows to the stream that becomes the response body. Failures other than cancellation
 * are logged and rethrown as InvalidOperationException rather than returned as an error result.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Repositories;
using Mddso.Common.Models.Packages;
using Jalridex.Mddso.Api.Helpers;
using Jalridex.Mddso.Api.Helpers.ScanHelpers;
using Jalridex.Mddso.Api.Models.Export.Csv;

namespace Jalridex.Mddso.Api.Mediator.Export.Csv.GenerateAllPackages;

public class GenerateAllPackagesCsvCommandHandler(
    IWorkflowScanHelper workflowScanHelper,
    IPackageRepository packageRepository,
    ICsvExportHelper csvExportHelper,
    IGlobalLabelKeysRepository globalLabelKeysRepository,
    ILogger<GenerateAllPackagesCsvCommandHandler> logger)
    : IRequestHandler<GenerateAllPackagesCsvCommandRequest, GenerateAllPackagesCsvCommandResponse>
{
    /// <summary>
    /// Base name handed to the file name sanitizer together with the "csv" extension, and also
    /// quoted in the failure message.
    /// </summary>
    private const string ExportFileName = "all-packages";

    public async Task<GenerateAllPackagesCsvCommandResponse> Handle(GenerateAllPackagesCsvCommandRequest request, CancellationToken cancellationToken)
    {
        logger.LogInformation("Starting CSV export for all packages");
        try
        {
            var latestScanIds = await workflowScanHelper.GetLatestScanIds(cancellationToken);
            logger.LogDebug("Retrieved {LatestScanCount} latest scan IDs", latestScanIds.Count);

            // The always-true predicate makes the repository return every package; narrowing to
            // the latest scans happens afterwards in ExtractPackages.
            var packages = await packageRepository.GetFilteredPackages(_ => true, cancellationToken);
            logger.LogDebug("Retrieved {PackageCount} packages", packages.Count);

            var globalLabelKeys = await globalLabelKeysRepository.GetAllGlobalLabelKeys(cancellationToken);
            // ToDictionary throws on a repeated key Id, and the catch below turns that into an
            // InvalidOperationException.
            var labelNamesById = globalLabelKeys.ToDictionary(k => k.Id, k => k.Name);

            var csvPackages = ExtractPackages(packages, latestScanIds, labelNamesById);
            logger.LogInformation("Extracted {ExportedCount} packages for CSV export", csvPackages.Count);

            var memoryStream = await csvExportHelper.WriteRecordsAsync(csvPackages, cancellationToken);
            logger.LogInformation("Successfully generated CSV for all packages");

            return new GenerateAllPackagesCsvCommandResponse
            {
                FileName = FileNameHelper.GetSanitizedExportFilename(ExportFileName, "csv"),
                CsvContent = memoryStream,
                Result = HandlerResponse.ResultType.Success,
            };
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // The catch filter lets OperationCanceledException reach the caller unchanged. Every
            // other exception is logged with this message and wrapped, with the original kept as
            // the inner exception.
            var errorMessage = $"Failed to generate CSV for all packages while creating export file '{ExportFileName}'.";
            logger.LogError(ex, "{ErrorMessage} Exception details: {Message}", errorMessage, ex.Message);
            throw new InvalidOperationException(errorMessage, ex);
        }
    }

    /// <summary>
    /// Keeps a package only when one of its repositories lists a scan ID contained in
    /// latestScanIds, and skips packages whose Repositories is null. Example: repositories with
    /// scan IDs {s1} and {s2} against a latest set {s2} keep the package. An empty latest set keeps
    /// none. Output order follows the input list.
    /// </summary>
    internal static List<CsvAllPackage> ExtractPackages(
        List<Package> packages, HashSet<string> latestScanIds, IReadOnlyDictionary<string, string> labelNamesById)
    {
        var csvPackages = new List<CsvAllPackage>();

        foreach (var package in packages)
        {
            if (package.Repositories == null)
            {
                continue;
            }

            var isFromLatestScan = package.Repositories.Any(r =>
                r.ScanIds.Any(latestScanIds.Contains));

            if (!isFromLatestScan)
            {
                continue;
            }

            csvPackages.Add(CsvAllPackage.FromPackage(package, labelNamesById));
        }

        return csvPackages;
    }
}
