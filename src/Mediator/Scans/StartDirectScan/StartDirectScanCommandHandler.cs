/*
 * Starts a scan over files uploaded directly with the request. It resolves the default storage
 * service and a workflow, stages the uploaded streams in a new per-request folder, publishes a
 * StartScanEvent over the event bus as an RPC, and validates the reply. PlanFiles checks every
 * name before SaveFiles writes any bytes, and RejectInvalidUpload deletes the staging folder when
 * either step fails. Saved paths are registered with the resource tracker under the scan ID, so a
 * rejected reply can release them through the same key. Lookup and validation failures come back
 * as a StartScanCommandResponse with an Error or NotFound result.
 */
using FluentValidation;
using Mddso.Common.Classes;
using Mddso.Common.Constants;
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Repositories;
using Mddso.Common.Models;
using Mddso.Common.Services.Interfaces;
using MediatR;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using Jalridex.Mddso.Api.EventBus;
using Jalridex.Mddso.Api.EventBus.Events.Scan.StartScan;
using Jalridex.Mddso.Api.Helpers;
using Jalridex.Mddso.Api.Integrations.DirectFile;
using Jalridex.Mddso.Api.Mediator.Scans.StartScan;
using Jalridex.Mddso.Api.Mediator.Service.GetDefaultService;
using Jalridex.Mddso.Api.Mediator.Workflows.CreateTemporary;

namespace Jalridex.Mddso.Api.Mediator.Scans.StartDirectScan;

public class StartDirectScanCommandHandler : IRequestHandler<StartDirectScanCommandRequest,
    StartScanCommandResponse>
{
    private readonly IMediator _mediator;
    /// <summary>
    /// Records staged file paths per scan ID. Remove is called with the same key when the scan
    /// reply fails validation.
    /// </summary>
    private readonly IResourceTracker _fileTracker;
    private readonly IEventBusService _eventBus;
    /// <summary>
    /// Checks the event-bus RPC reply. An invalid reply becomes an error response, but only after
    /// the files are tracked.
    /// </summary>
    private readonly IValidator<StartScanRpcResponse> _validator;
    private readonly IWorkflowRepository _workflowRepository;
    private readonly IEventBusTenantProvider _tenantProvider;
    private readonly ILogger<StartDirectScanCommandHandler> _logger;

    public StartDirectScanCommandHandler(IMediator mediator,
        IResourceTracker fileTracker,
        IEventBusService eventBus,
        IValidator<StartScanRpcResponse> validator,
        IWorkflowRepository workflowRepository,
        IEventBusTenantProvider tenantProvider,
        ILogger<StartDirectScanCommandHandler> logger)
    {
        _mediator = mediator;
        _fileTracker = fileTracker;
        _eventBus = eventBus;
        _validator = validator;
        _workflowRepository = workflowRepository;
        _tenantProvider = tenantProvider;
        _logger = logger;
    }

    public async Task<StartScanCommandResponse> Handle(StartDirectScanCommandRequest request,
        CancellationToken cancellationToken)
    {
        // start a single scan of all elements in list
        var getDefaultServiceResponse = await _mediator.Send(new GetDefaultServiceQuery
        {
            UserInfo = request.UserInfo
        }, cancellationToken);

        // A missing storage ID counts as failure even when the query reports Success, because the scan
        // event needs it.
        if (getDefaultServiceResponse.Result != GetDefaultServiceQueryResponse.ResultType.Success ||
            string.IsNullOrEmpty(getDefaultServiceResponse.StorageId))
        {
            return ErrorResponse("Failed to retrieve default service.");
        }

        // ResolveWorkflow returns exactly one non-null item: either the workflow, or a ready
        // response to hand straight back.
        var (workflow, workflowResolutionError) = await ResolveWorkflow(request, cancellationToken);
        if (workflowResolutionError is not null)
        {
            return workflowResolutionError;
        }

        // Files is an IEnumerable that is read several times below (count, planning, naming), so
        // it is materialized once here.
        var files = request.Files.ToList();
        // This check runs before the staging folder exists, so an empty upload leaves nothing on
        // disk to delete.
        if (files.Count == 0)
        {
            _logger.LogWarning("Rejected direct scan: upload contains no files");
            return ErrorResponse("Upload contains no files.");
        }

        // Each request gets its own GUID-named folder under the staging root. It is created before
        // planning so that any rejection can delete it as a whole.
        var scanPath = Path.Combine(CommonEnvironmentVariables.GetStagingRoot(), Guid.CreateVersion7().ToString());
        Directory.CreateDirectory(scanPath);

        // Validate every upload filename before any bytes hit the staging directory.
        var (plannedFiles, plannedError) = PlanFiles(files, scanPath);
        if (plannedError is not null)
        {
            return plannedError;
        }

        List<string> filePaths;
        try
        {
            // SaveFiles rethrows the first write failure, which lands in the catch below, and
            // files already written go with the folder.
            filePaths = await SaveFiles(plannedFiles, cancellationToken);
        }
        catch (Exception)
        {
            // Only the folder cleanup of RejectInvalidUpload is used here. Its "Invalid filename"
            // response is discarded.
            RejectInvalidUpload(scanPath);
            // After cleanup, a cancelled token raises OperationCanceledException instead of
            // returning an error response.
            cancellationToken.ThrowIfCancellationRequested();
            return ErrorResponse("Failed to save uploaded files.");
        }

        // The scan name comes from the raw upload names, while the repository display name is
        // built from the sanitized names.
        var scanName = BuildScanName(files, request.JobName);
        var repositoryName = DirectFileDisplayName.FromFileNames(plannedFiles.Select(planned => planned.SafeFileName));

        var startScanResponse = await StartScan(request, workflow, getDefaultServiceResponse.StorageId, scanPath, scanName, repositoryName, cancellationToken);
        var validationResult = await _validator.ValidateAsync(startScanResponse, cancellationToken);

        // When the reply has no ScanId, a new GUID becomes the tracking key. The same value is
        // passed to Remove below, so the tracked files can still be removed.
        var scanIdWithFallback = startScanResponse.ScanId ?? Guid.CreateVersion7().ToString();
        
        // track all files with scan-specific tracking
        filePaths.ForEach(filePath => _fileTracker.TrackFile(scanIdWithFallback, filePath));

        // Files are tracked on both outcomes. On success they stay tracked with the scan, and
        // ScanIds holds the reply's own ScanId, not the fallback key.
        if (validationResult.IsValid)
        {
            return new StartScanCommandResponse
            {
                Result = HandlerResponse.ResultType.Success,
                ScanIds = new[] {
                    startScanResponse.ScanId
                }
            };
        }
        
        _logger.LogError("Direct scan validation failed for scan ID {ScanId}: {Errors}",
            startScanResponse.ScanId, string.Join(", ", validationResult.Errors.Select(e => e.ErrorMessage)));

        // Clean up the uploaded files, since we're not going to use them
        await _fileTracker.Remove(scanIdWithFallback, cancellationToken);

        return ErrorResponse("Failed to start scan.");
    }

    /// <summary>
    /// The default workflow ID never reaches the repository: a temporary workflow is created
    /// instead, and a failed creation passes its message through ErrorResponse. Any other ID that
    /// the repository cannot find yields NotFound with that ID in the message.
    /// </summary>
    private async Task<(Workflow?, StartScanCommandResponse?)> ResolveWorkflow(StartDirectScanCommandRequest request, CancellationToken cancellationToken)
    {
        if (request.WorkflowId == WorkflowConstants.DefaultWorkflowId)
        {
            var createTemporaryWorkflowCommandResponse = await _mediator.Send(new CreateTemporaryWorkflowCommandRequest(), cancellationToken);

            if (createTemporaryWorkflowCommandResponse.Result != HandlerResponse.ResultType.Success ||
                createTemporaryWorkflowCommandResponse.Workflow == null)
            {
                return (null, ErrorResponse(createTemporaryWorkflowCommandResponse.ResponseMessage));
            }

            return (createTemporaryWorkflowCommandResponse.Workflow, null);
        }

        var workflow = await _workflowRepository.GetById(request.WorkflowId, cancellationToken);
        if (workflow == null)
        {
            return (null,
                new StartScanCommandResponse
                {
                    Result = HandlerResponse.ResultType.NotFound,
                    ResponseMessage = $"Workflow with ID {request.WorkflowId} not found.",
                });
        }

        return (workflow, null);
    }

    /// <summary>
    /// Reject duplicate-name payloads or ones with devious filenames, 
    /// before attempting to do any sort of save to disk.
    /// </summary>
    private (
        List<(StartDirectScanCommandRequestFileInfo File, string FilePath, string SafeFileName)> PlannedFiles,
        StartScanCommandResponse? Error) PlanFiles(List<StartDirectScanCommandRequestFileInfo> files, string scanPath)
    {
        var plannedFiles = new List<(StartDirectScanCommandRequestFileInfo File, string FilePath, string SafeFileName)>();
        foreach (var file in files)
        {
            // Names are sanitized one by one in upload order, and the first bad name stops
            // planning. The partial list returned with the error is not used by Handle.
            var safeFileName = FileNameHelper.SanitizeUploadedFileName(file.FileName);
            // An empty sanitized name means nothing usable is left of the upload's name, so the
            // whole upload is rejected and the staging folder is deleted.
            if (safeFileName.Length == 0)
            {
                _logger.LogError("Rejected direct scan: unsafe filename in upload {FileName}", file.FileName);
                return (plannedFiles, RejectInvalidUpload(scanPath));
            }

            // A time-ordered GUID prefix keeps paths distinct even when names repeat. For example,
            // two uploads named report.pdf become {guid1}_report.pdf and {guid2}_report.pdf.
            var filePath = Path.Combine(scanPath, $"{Guid.CreateVersion7()}_{safeFileName}");
            // This is a second guard after Path.Combine. If the helper reports the combined path
            // as outside scanPath, the upload is rejected in the same way.
            if (!FileNameHelper.IsPathInsideDirectory(filePath, scanPath))
            {
                _logger.LogError("Rejected direct scan: resolved path escapes scan directory for upload {FileName}",
                    file.FileName);
                return (plannedFiles, RejectInvalidUpload(scanPath));
            }

            plannedFiles.Add((file, filePath, safeFileName));
        }

        return (plannedFiles, null);
    }

    /// <summary>
    /// Now we stream all files to disk, one after another
    /// </summary>
    private async Task<List<string>> SaveFiles(
        List<(StartDirectScanCommandRequestFileInfo File, string FilePath, string SafeFileName)> plannedFiles,
        CancellationToken cancellationToken)
    {
        var filePaths = new List<string>();
        // Files are written one at a time in upload order, so the first failure stops the
        // remaining files from being written.
        foreach (var (file, filePath, _) in plannedFiles)
        {
            try
            {
                // The path is added before the write; a file that fails partway is removed with
                // the whole staging folder by the caller.
                filePaths.Add(filePath);
                await SaveFile(file, filePath, cancellationToken);
            }
            catch (Exception e)
            {
                // A failed file is logged and the error is passed on, so no scan starts on
                // partial files.
                _logger.LogError(e, "Failed to process for direct scan {FileName}", file.FileName);
                throw;
            }
        }

        return filePaths;
    }

    /// <summary>
    /// message may be null and is passed through unchanged.
    /// </summary>
    private static StartScanCommandResponse ErrorResponse(string? message)
    {
        return new StartScanCommandResponse
        {
            Result = HandlerResponse.ResultType.Error,
            ResponseMessage = message,
        };
    }

    /// <summary>
    /// Finally, initiate the scan
    /// </summary>
    private async Task<StartScanRpcResponse> StartScan(StartDirectScanCommandRequest request, Workflow workflow,
        string storageId, string folderPath, string scanName, string repositoryName, CancellationToken cancellationToken)
    {
        // Since this isn't a workflow, we need to attach additional properties that the worker service will need
        var additionalProperties = new global::Mddso.Common.Data.Projections.AdditionalProperties
        {
            // These properties are serialized to JSON into the event's AdditionalProperties
            // string. The workflow's Id goes here, while the event's WorkflowId field below
            // carries the workflow's ScanConfigurationId. A non-blank job name, trimmed, takes
            // precedence over the file-based name as RepositoryName. RepositoryId is a new GUID on
            // every call.
            ProtocolType = ProtocolType.DirectFile.ToString(),
            WorkflowId = workflow.Id,
            Connection = "DefaultStorage",
            PackageType = "DirectFile",
            RepositoryId = Guid.CreateVersion7().ToString(),
            RepositoryName = string.IsNullOrWhiteSpace(request.JobName) ? repositoryName : request.JobName.Trim(),
            ServiceName = "DefaultStorage",
            WorkflowName = workflow.Name,
            Metadata = request.Metadata,

            // Real file source
            FolderPath = folderPath,
        };

        // The scan is Instant, with no schedule, partition or real-time config. The event is
        // published as an RPC and awaited, and Handle validates its reply.
        var startScanRequest = new StartScanEvent
        {
            TenantId = _tenantProvider.TenantId,
            ScanScheduleId = null,
            ScanConfigDto = new ScanConfigDto()
            {
                RealTimeScanConfig = null,
            },
            ScanType = Api.Dtos.Scan.Type.ScanTypeDto.Instant,
            StorageId = storageId, // Need a valid one
            UserInfo = request.UserInfo,
            WorkflowId = workflow.ScanConfigurationId,
            Name = scanName,
            ScanPartition = null,
            AdditionalProperties = System.Text.Json.JsonSerializer.Serialize(additionalProperties),
        };

        return await _eventBus.PublishRpc<StartScanEvent, StartScanRpcResponse>(
            startScanRequest, cancellationToken);
    }

    /// <summary>
    /// Deletes the staging folder recursively if it exists. A delete failure is only logged at
    /// Debug level, so the caller still gets the fixed "Invalid filename" response.
    /// </summary>
    private StartScanCommandResponse RejectInvalidUpload(string scanPath)
    {
        if (Directory.Exists(scanPath))
        {
            try
            {
                Directory.Delete(scanPath, recursive: true);
            }
            catch (Exception ex)
            {
                _logger.LogDebug(ex, "Failed to clean up scan directory {ScanPath} after rejecting unsafe upload", scanPath);
            }
        }

        return new StartScanCommandResponse
        {
            Result = HandlerResponse.ResultType.Error,
            ResponseMessage = "Invalid filename in upload.",
        };
    }

    /// <summary>
    /// Handle calls this only with a non-empty list. A non-blank job name is trimmed and used; a
    /// single file uses its unsanitized upload name; otherwise three files give "Analyze - 3
    /// files".
    /// </summary>
    static string BuildScanName(List<StartDirectScanCommandRequestFileInfo> files, string? jobName)
    {
        if (!string.IsNullOrWhiteSpace(jobName))
        {
            return jobName.Trim();
        }

        if (files.Count == 1)
        {
            return files[0].FileName;
        }

        return $"Analyze - {files.Count} files";
    }

    /// <summary>
    /// Stream upload bytes straight to its scan-scoped path. Returns the byte count written.
    /// </summary>
    static async Task<long> SaveFile(StartDirectScanCommandRequestFileInfo file, string filePath,
        CancellationToken cancellationToken)
    {
        // The path has a new GUID prefix inside a new folder, so OpenWrite creates a new file
        // rather than writing into an existing one.
        await using var fileStream = File.OpenWrite(filePath);
        await file.Stream.CopyToAsync(fileStream, cancellationToken);
        var fileSize = fileStream.Length;
        await file.Stream.DisposeAsync();
        return fileSize;
    }
}
