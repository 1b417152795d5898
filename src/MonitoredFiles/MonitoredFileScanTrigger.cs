/*
 * Starts one scan covering a list of monitored files. It resolves the default service's storage id
 * and a workflow, copies each member's stored bytes into a new staging folder, then publishes a
 * StartScanEvent as an RPC over the event bus and returns the scan id from the reply. The first
 * list entry acts as the anchor, supplying the workflow id, the group key and log context. A null
 * result means no scan was started and any staging folder was deleted; a non-null id hands folder
 * cleanup to the resource tracker.
 */
using System.Text.Json;
using MediatR;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using Jalridex.Mddso.Api.Dtos.Scan.Type;
using Jalridex.Mddso.Api.EventBus;
using Jalridex.Mddso.Api.EventBus.Events.Scan.StartScan;
using Jalridex.Mddso.Api.Mediator.Service.GetDefaultService;
using Jalridex.Mddso.Api.Mediator.Workflows.CreateTemporary;
using Mddso.Common.Classes;
using Mddso.Common.Constants;
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Projections;
using Mddso.Common.Data.Repositories;
using Mddso.Common.Models;
using Mddso.Common.Services.Interfaces;

namespace Jalridex.Mddso.Api.MonitoredFiles;

public class MonitoredFileScanTrigger(
    IMediator mediator,
    IEventBusService eventBus,
    IWorkflowRepository workflowRepository,
    IEventBusTenantProvider tenantProvider,
    IArtifactStore artifactStore,
    IResourceTracker resourceTracker,
    ILogger<MonitoredFileScanTrigger> logger) : IMonitoredFileScanTrigger
{
    public async Task<string?> TriggerScan(IReadOnlyList<MonitoredFile> monitoredFiles, string displayName, UserInfo userInfo, CancellationToken cancellationToken = default)
    {
        // An empty list returns null before any service lookup or staging.
        if (monitoredFiles.Count == 0)
        {
            return null;
        }

        var anchor = monitoredFiles[0];

        // Resolve the default service — the StorageId the scan is scoped to.
        var defaultService = await mediator.Send(new GetDefaultServiceQuery { UserInfo = userInfo }, cancellationToken);
        if (defaultService.Result != GetDefaultServiceQueryResponse.ResultType.Success || string.IsNullOrEmpty(defaultService.StorageId))
        {
            logger.LogError("Monitored re-scan {Anchor}: default service unavailable", anchor.Id);
            return null;
        }

        // Only the anchor's workflow id is used, even if other members name a different workflow.
        var workflow = await ResolveWorkflow(anchor.WorkflowId, cancellationToken);
        if (workflow == null)
        {
            logger.LogError("Monitored re-scan {Anchor}: no usable workflow", anchor.Id);
            return null;
        }

        // Stage the group's current content into a fresh directory for the downstream scanner.
        var stagingDir = Path.Combine(CommonEnvironmentVariables.GetStagingRoot(), Guid.CreateVersion7().ToString());
        // Staging is created before any copy; it is removed again if nothing is staged, a copy
        // fails or no scan id comes back, and is otherwise tracked under the scan id.
        Directory.CreateDirectory(stagingDir);

        var stagedCount = 0;
        var usedNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        foreach (var member in monitoredFiles)
        {
            // A member with missing bytes is skipped and the scan goes ahead with the rest; the
            // sweep still records a run for it.
            if (!artifactStore.Exists(member.StorageRef))
            {
                logger.LogError("Monitored re-scan {MonitoredFileId}: stored bytes missing at {StorageRef}", member.Id, member.StorageRef);
                continue;
            }

            // Dedupe flattened names so two members with the same original name don't collide.
            var safeName = string.IsNullOrWhiteSpace(member.OriginalFileName) ? "artifact" : Path.GetFileName(member.OriginalFileName);
            if (!usedNames.Add(safeName))
            {
                // The prefix is the count already staged: a second "report.pdf" arriving after one
                // staged file becomes "1_report.pdf".
                safeName = $"{stagedCount}_{safeName}";
                usedNames.Add(safeName);
            }

            var stagedPath = Path.Combine(stagingDir, safeName);
            try
            {
                await using var source = await artifactStore.Get(member.StorageRef, cancellationToken);
                await using var destination = File.Create(stagedPath);
                await source.CopyToAsync(destination, cancellationToken);
            }
            catch
            {
                // One failed copy removes the whole staging folder and rethrows, so no partial
                // scan is started.
                DeleteStaging(stagingDir);
                throw;
            }
            stagedCount++;
        }

        // Reached when every member's bytes were missing.
        if (stagedCount == 0)
        {
            logger.LogError("Monitored re-scan {Anchor}: no stored bytes available for any member", anchor.Id);
            DeleteStaging(stagingDir);
            return null;
        }

        var groupKey = anchor.GroupId ?? anchor.Id;
        var additionalProperties = new AdditionalProperties
        {
            ProtocolType = ProtocolType.DirectFile.ToString(),
            WorkflowId = workflow.Id,
            Connection = "DefaultStorage",
            PackageType = "DirectFile",
            RepositoryId = $"monitored_{groupKey}_{Guid.CreateVersion7()}",
            RepositoryName = displayName,
            ServiceName = "DefaultStorage",
            WorkflowName = workflow.Name,
            Metadata = null,
            FolderPath = stagingDir
        };

        var scanEvent = new StartScanEvent
        {
            TenantId = tenantProvider.TenantId,
            ScanScheduleId = null,
            ScanConfigDto = new ScanConfigDto
            {
                RealTimeScanConfig = null
            },
            ScanType = ScanTypeDto.Instant,
            StorageId = defaultService.StorageId,
            UserInfo = userInfo,
            WorkflowId = workflow.ScanConfigurationId,
            Name = $"Monitor - {displayName}",
            ScanPartition = null,
            AdditionalProperties = JsonSerializer.Serialize(additionalProperties)
        };

        // Waits for the scan service's reply; its ScanId is null when no scan was created.
        var response = await eventBus.PublishRpc<StartScanEvent, StartScanRpcResponse>(scanEvent, cancellationToken);
        var scanId = response.ScanId;

        if (scanId != null)
        {
            // Track the staged folder for delayed cleanup: the scanner may still be
            // reading it when the scan returns.
            resourceTracker.TrackFolder(scanId, stagingDir);
        }
        else
        {
            DeleteStaging(stagingDir);
        }

        return scanId;
    }

    private void DeleteStaging(string stagingDir)
    {
        try
        {
            // Recursive delete removes staged files as well; only IO and access errors are
            // swallowed with a warning.
            Directory.Delete(stagingDir, recursive: true);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            logger.LogWarning(ex, "Could not delete staging folder {StagingDir}", stagingDir);
        }
    }

    private async Task<Workflow?> ResolveWorkflow(string workflowId, CancellationToken cancellationToken)
    {
        // An empty id or the default workflow id skips the lookup, and an id that is not found
        // falls through as well; both cases create a temporary workflow.
        if (!string.IsNullOrEmpty(workflowId) && workflowId != WorkflowConstants.DefaultWorkflowId)
        {
            var existing = await workflowRepository.GetById(workflowId, cancellationToken);
            if (existing != null)
            {
                return existing;
            }
        }

        var createResult = await mediator.Send(new CreateTemporaryWorkflowCommandRequest(), cancellationToken);
        // A failed creation yields null, which TriggerScan reports as no usable workflow before
        // any staging happens.
        return createResult.Result == CreateTemporaryWorkflowCommandResponse.ResultType.Success ? createResult.Workflow : null;
    }
}
