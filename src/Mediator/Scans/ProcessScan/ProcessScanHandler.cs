using Mddso.Common.Data.Composites;
using Mddso.Common.Data.Entities.ExtendedEntities;
using Mddso.Common.Models;
using Mddso.Common.Helpers.Files;
using Mddso.Common.Logging;
using MediatR;
using Microsoft.Extensions.Logging;
using Jalridex.Mddso.Api.Extensions;
using Jalridex.Mddso.Api.Models;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.Mediator.Scans.ProcessScan;

public class ProcessScanHandler(IFileHelper fileHelper, IAuditLogger auditLogger)
    : IRequestHandler<ProcessScanRequest, RpcResponse>
{
    // Streams the scan's file rows and folds each one into the running tally.
    // Severity counts are deduplicated PER FILE (a file's root + child vulnerabilities fold
    // into one map); scan-level totals are the sum across files.
    public async Task<RpcResponse> Handle(ProcessScanRequest request, CancellationToken cancellationToken)
    {
        var tally = new ScanAuditTally();

        await foreach (var projection in fileHelper.StreamFileStatisticsProjections(request.Scan.Id, cancellationToken))
        {
            TallyProjection(tally, projection);
        }

        var blockedLicenseIds = await fileHelper.GetBlockedLicenseIds(request.Scan.Id, cancellationToken);

        // A scan with no file rows leaves AllFailed true, so it is reported as Failed.
        var stats = new ScanStats
        {
            ScanningState = tally.AllFailed ? ScanningState.Failed : request.Scan.ScanningState,
            Criticals = tally.Criticals,
            Highs = tally.Highs,
            Mediums = tally.Mediums,
            Lows = tally.Lows,
            Unknowns = tally.Unknowns,
            TotalVulnerabilities = tally.TotalVulnerabilities,
            FilesWithSecrets = tally.FilesWithSecrets,
            FilesWithMalware = tally.FilesWithMalware,
            BlockedLicenses = blockedLicenseIds.Select(id => new LicenseInfo { Id = id })
        };

        var log = stats.BuildLog(request.Scan.Id);
        // Any state other than Completed is logged at Error level, not only Failed.
        var level = stats.ScanningState == ScanningState.Completed ? LogLevel.Information : LogLevel.Error;
        await auditLogger.Log(level, LogType.Msg, "System", log, cancellationToken);

        return new RpcResponse { Result = RpcResponse.ResultType.Success };
    }

    private static void TallyProjection(ScanAuditTally tally, FileStatisticsProjection projection)
    {
        // This runs for every row, including rows without a core result, so those rows still count
        // toward AllFailed.
        tally.ObserveProcessingState(projection.ProcessingState);

        // Only files with a core result contribute to the malware/secrets tallies.
        if (projection.HasCoreResult)
        {
            // A single file can add to both the malware count and the secrets count.
            tally.CountFlags(projection.IsMalware, projection.HasSecrets);
        }

        // A vulnerability on the root result and one on an extracted child can share a tracking ID,
        // so dedupe vulnerabilities per file (root + children) before tallying.
        var fileVulnerabilities = new Dictionary<string, Severity>();
        // The root is collected before the children, so its severity wins for a shared ID. For
        // example, root A Critical plus child A High and B Low gives Criticals 1, Lows 1, total 2.
        CollectVulnerabilities(fileVulnerabilities, projection.Vulnerabilities);
        foreach (var extracted in projection.ExtractedFiles)
        {
            // A child with null vulnerabilities adds nothing; the root list is read without a null
            // guard.
            CollectVulnerabilities(fileVulnerabilities, extracted.Vulnerabilities ?? []);
        }

        tally.CountSeverities(fileVulnerabilities.Values);
    }

    // Records each vulnerability's severity keyed by its (non-empty) tracking ID, keeping the first
    // severity seen for a duplicated ID.
    private static void CollectVulnerabilities(Dictionary<string, Severity> fileVulnerabilities,
        IEnumerable<FileStatisticsVulnerability> vulnerabilities)
    {
        foreach (var vuln in vulnerabilities)
        {
            // Vulnerabilities with a null or empty ID are dropped and never counted.
            if (!string.IsNullOrEmpty(vuln.Id))
            {
                // TryAdd ignores later duplicates without throwing.
                fileVulnerabilities.TryAdd(vuln.Id, vuln.Severity);
            }
        }
    }

    // Running severity/flag counters for the scan-complete audit. Totals are the sum across the
    // per-file tallies this has been fed; AllFailed stays true only while every file observed so
    // far has Failed.
    private sealed class ScanAuditTally
    {
        public bool AllFailed { get; private set; } = true;
        public int Criticals { get; private set; }
        public int Highs { get; private set; }
        public int Mediums { get; private set; }
        public int Lows { get; private set; }
        public int Unknowns { get; private set; }
        public int FilesWithSecrets { get; private set; }
        public int FilesWithMalware { get; private set; }

        public int TotalVulnerabilities =>
            Criticals + Highs + Mediums + Lows + Unknowns;

        // AllFailed only survives the scan if every file is Failed; any other state clears it.
        public void ObserveProcessingState(int processingState)
        {
            // Only the value 1 keeps AllFailed set. Once it is cleared, no later row can set it
            // again.
            if (processingState != FileStatisticsProjection.Failed)
            {
                AllFailed = false;
            }
        }

        public void CountFlags(bool isMalware, bool hasSecrets)
        {
            if (isMalware) FilesWithMalware++;
            if (hasSecrets) FilesWithSecrets++;
        }

        public void CountSeverities(IEnumerable<Severity> severities)
        {
            foreach (var severity in severities)
            {
                CountSeverity(severity);
            }
        }

        private void CountSeverity(Severity severity)
        {
            switch (severity)
            {
                case Severity.Critical:
                    Criticals++;
                    break;
                case Severity.High:
                    Highs++;
                    break;
                case Severity.Medium:
                    Mediums++;
                    break;
                case Severity.Low:
                    Lows++;
                    break;
                default:
                    // Any severity outside these four cases is counted as Unknown and still adds
                    // to TotalVulnerabilities.
                    Unknowns++;
                    break;
            }
        }
    }
}
