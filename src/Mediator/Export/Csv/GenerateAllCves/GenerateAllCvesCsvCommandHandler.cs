/*
 * Builds a CSV of the CVEs found in packages that belong to the latest scans, optionally limited
 * to chosen severities. Handle fetches the latest scan ids and every package with at least one
 * vulnerability, and hands both to ExtractCves for filtering. It then passes the resulting rows to
 * the CSV helper, which produces the content stream. Failures other than cancellation are logged
 * and rethrown wrapped in an InvalidOperationException; cancellation propagates unchanged.
 */
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Repositories;
using Mddso.Common.Models.Packages;
using MediatR;
using Microsoft.Extensions.Logging;
using Jalridex.Mddso.Api.Domain.Http;
using Jalridex.Mddso.Api.Helpers;
using Jalridex.Mddso.Api.Helpers.ScanHelpers;
using Jalridex.Mddso.Api.Models.Export.Csv;
using jalridex.mdss.core.infrastructure;

namespace Jalridex.Mddso.Api.Mediator.Export.Csv.GenerateAllCves;

public class GenerateAllCvesCsvCommandHandler : IRequestHandler<GenerateAllCvesCsvCommandRequest, GenerateAllCvesCsvCommandResponse>
{
	private IWorkflowScanHelper workflowScanHelper;
	private IPackageRepository packageRepository;
	private ICsvExportHelper csvExportHelper;
	private ILogger<GenerateAllCvesCsvCommandHandler> logger;

	/// <summary>
	/// Base name passed to FileNameHelper for the download file and quoted in the error messages.
	/// </summary>
	private const string ExportFileName = "all-cves";

	public GenerateAllCvesCsvCommandHandler(
		IWorkflowScanHelper workflowScanHelper,
		IPackageRepository packageRepository,
		ICsvExportHelper csvExportHelper,
		ILogger<GenerateAllCvesCsvCommandHandler> logger)
	{
		this.workflowScanHelper = workflowScanHelper;
		this.packageRepository = packageRepository;
		this.csvExportHelper = csvExportHelper;
		this.logger = logger;
	}

	public async Task<GenerateAllCvesCsvCommandResponse> Handle(GenerateAllCvesCsvCommandRequest request, CancellationToken cancellationToken)
	{
		logger.LogInformation(
			"Starting CSV export for all CVEs with severities: {Severities}",
			request.Severities is { Count: > 0 } ? string.Join(',', request.Severities) : "none (all)");

		try
		{
			var latestScanIds = await workflowScanHelper.GetLatestScanIds(cancellationToken);
			logger.LogDebug("Retrieved {LatestScanCount} latest scan IDs", latestScanIds.Count);

			var packages = await packageRepository.GetFilteredPackages(
				p => p.Vulnerabilities != null && p.Vulnerabilities.Count > 0,
				cancellationToken);
			logger.LogDebug("Retrieved {PackageCount} packages with vulnerabilities", packages.Count);

			var cves = ExtractCves(packages, latestScanIds, request.Severities);
			logger.LogInformation("Extracted {CveCount} CVEs for CSV export", cves.Count);

			var csvContent = await csvExportHelper.WriteRecordsAsync(cves, cancellationToken);
			logger.LogInformation("Successfully generated CSV for all CVEs");

			return new GenerateAllCvesCsvCommandResponse
			{
				FileName = FileNameHelper.GetSanitizedExportFilename(ExportFileName, "csv"),
				CsvContent = csvContent,
				Result = HandlerResponse.ResultType.Success
			};
		}
		catch (Exception ex) when (ex is not OperationCanceledException)
		{
			logger.LogError(
				ex,
				"{ErrorMessage} Exception details: {Message}",
				$"Failed to generate CSV for all CVEs while creating export file '{ExportFileName}'.",
				ex.Message);

			throw new InvalidOperationException($"Failed to generate CSV for all CVEs while creating export file '{ExportFileName}'.", ex);
		}
	}

	/// <summary>
	/// Keeps a package only if one of its repositories has a scan id in latestScanIds. It then
	/// emits one row per vulnerability that passes the severity filter, each tied to the first such
	/// repository; a null or empty filter keeps all severities. Example: filter [High] on a current
	/// package with High, Low and High vulnerabilities gives two rows, while a package seen only in
	/// older scans gives none.
	/// </summary>
	internal static List<CsvCve> ExtractCves(
		List<Package> packages,
		HashSet<string> latestScanIds,
		List<Severity> severityFilter)
	{
		List<CsvCve> cves = new();

		foreach (var package in packages)
		{
			if (package.Repositories == null || package.Vulnerabilities == null)
				continue;

			// Only the first repository found in a current scan is used, so a package in several
			// current repositories still yields one row per CVE.
			var latestRepo = package.Repositories
				.FirstOrDefault(r => r.ScanIds.Any(latestScanIds.Contains));

			if (latestRepo == null)
				continue;

			foreach (var vulnerability in package.Vulnerabilities)
			{
				if (severityFilter != null && severityFilter.Count > 0 && !severityFilter.Contains(vulnerability.Severity))
					continue;

				cves.Add(CsvCve.FromPackageCve(package, vulnerability, latestRepo));
			}
		}

		return cves;
	}
}
