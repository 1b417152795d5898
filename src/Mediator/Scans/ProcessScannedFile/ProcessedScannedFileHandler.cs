/*
 * Turns one scanned file's result into a single audit-log entry. GetScanStats counts
 * vulnerabilities by severity, flags secrets and malware, lists blocked licenses and maps the
 * file's processing state. Handle then builds the log text from those stats and the file name,
 * writes it through the audit logger under LogType.Scan with "System" as the actor, and replies
 * Ok.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Mddso.Common.Data.Composites;
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Entities.ExtendedEntities;
using Mddso.Common.Data.Enums;
using Mddso.Common.Extensions;
using Mddso.Common.Logging;
using Mddso.Common.Models;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus.common;
using Jalridex.Mddso.Api.Models;

namespace Jalridex.Mddso.Api.Mediator.Scans.ProcessScannedFile;

public class ProcessedScannedFileHandler : IRequestHandler<ProcessScannedFileRequest, RpcResponse>
{
    private readonly IAuditLogger _auditLogger;

    public ProcessedScannedFileHandler(IAuditLogger auditLogger)
    {
        _auditLogger = auditLogger;
    }

    public async Task<RpcResponse> Handle(ProcessScannedFileRequest request, CancellationToken cancellationToken)
    {
        // A file with no CoreResult still gets stats, with every count at zero and an empty
        // license list, so its processing state is still logged.
        var scanStats = GetScanStats(request.File);
        var auditLog = scanStats.BuildLog(request.File.Name);
        
        // Only a Failed state is logged at Error, and every other state is logged at Information.
        var logLevel = scanStats.ScanningState == ScanningState.Failed ? LogLevel.Error : LogLevel.Information;
        await _auditLogger.Log(logLevel, LogType.Scan, "System", auditLog, cancellationToken);
        return new RpcResponse{Result = RpcResponse.ResultType.Ok};
    }
    private static ScanStats GetScanStats(FileWithScanResult file)
    {

        var result = file.CoreResult; 
        var issues = result?.GetVulnerabilityIssues();
       
        // TotalVulnerabilities adds Critical, High, Medium and Low but not Unknown, so counts of
        // 2, 1, 0 and 3 with 5 unknowns give 6. A null issues makes the lifted sum null, which
        // becomes 0. Blocked licenses are de-duplicated by Id.
        var scanStates = new ScanStats
        {
            Criticals = issues?.Critical ?? 0,
            Highs = issues?.High ?? 0,
            Mediums =  issues?.Medium ?? 0,
            Lows = issues?.Low ?? 0,
            Unknowns = issues?.Unknown ?? 0,
            TotalVulnerabilities = issues?.Critical + issues?.High + issues?.Medium + issues?.Low ?? 0,
            FilesWithSecrets = result?.HasSecrets() == true ? 1 : 0,
            FilesWithMalware = result?.IsMalware() == true ? 1 : 0,
            BlockedLicenses = result?.GetLicenses()?.Blocked?.DistinctBy(l => l.Id).Select(l => new LicenseInfo{
                Category = l.Category,
                Id = l.Id,
                Url = l.Url
            }) ?? [],
            ScanningState = MapFileProcessingState(file.ProcessingState),
        };

        return scanStates;
    }

    private static ScanningState MapFileProcessingState(ProcessingState processingState)
    {
        // Only four processing states are mapped. Any other value throws NotImplementedException,
        // which leaves Handle before anything is logged.
        return processingState switch
        {
            ProcessingState.Cancelled => ScanningState.Aborted,
            ProcessingState.Pending => ScanningState.Pending,
            ProcessingState.Processing =>ScanningState.Started,
            ProcessingState.Failure => ScanningState.Failed,
            _ => throw new NotImplementedException()
        };
    }
}
