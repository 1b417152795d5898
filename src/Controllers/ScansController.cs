/*
 * Exposes the HTTP API for managing scans: starting them from a DTO or from uploaded files,
 * stopping them, listing and fetching results, schedules, deletion, cleanup, per-file and archive
 * results, and vulnerability trends. Most actions forward their input to a MediatR handler and
 * translate the handler's HandlerResponse.ResultType into an HTTP result, and each action has its
 * own mapping. StopScan and GetById use the event bus directly, and GetById also merges in counts
 * from the statistics repository. GetLatestScans calls GetScans in-process and post-processes its
 * result. Every action requires the administrative policy, and the two start actions also require
 * an active license.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json;
using Asp.Versioning;
using Mddso.Common.Constants;
using Mddso.Common.Data.Composites;
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Repositories;
using Mddso.Common.Data.Repositories.Generics;
using Mddso.Common.Events.Scans.GetScan;
using Mddso.Common.Models;
using Mddso.Common.Models.CoreDtos;
using Mddso.Core.Common.Scans;
using Mddso.Common.Services.Classes;
using Jalridex.Mddso.Api.Dtos.Scan;
using Jalridex.Mddso.Api.Dtos.ScanSchedules;
using Jalridex.Mddso.Api.EventBus;
using Jalridex.Mddso.Api.EventBus.Events.Scan.GetFile;
using Jalridex.Mddso.Api.EventBus.Events.Scan.StopScan;
using Jalridex.Mddso.Api.Exceptions;
using Jalridex.Mddso.Api.Extensions;
using Jalridex.Mddso.Api.Helpers;
using Jalridex.Mddso.Api.Helpers.ScanHelpers;
using Jalridex.Mddso.Api.Mediator;
using Jalridex.Mddso.Api.Mediator.Files.GetCoreResult;
using Jalridex.Mddso.Api.Mediator.Files.GetFilesInArchive;
using Jalridex.Mddso.Api.Mediator.Scans.CleanupScans;
using Jalridex.Mddso.Api.Mediator.Scans.DeleteScans;
using Jalridex.Mddso.Api.Mediator.Scans.GetScanOverview;
using Jalridex.Mddso.Api.Mediator.Scans.GetScans;
using Jalridex.Mddso.Api.Mediator.Scans.GetScansByServiceAndRepo;
using Jalridex.Mddso.Api.Mediator.Scans.GetServiceLastScan;
using Jalridex.Mddso.Api.Mediator.Scans.GetVulnerabilityTrendDetails;
using Jalridex.Mddso.Api.Mediator.Scans.StartDirectScan;
using Jalridex.Mddso.Api.Mediator.Scans.StartScan;
using Jalridex.Mddso.Api.Models;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Mvc;
using Microsoft.IdentityModel.Tokens;
using jalridex.mdss.database.common;
using Jalridex.Mddso.Api.Mediator.Scans.GetFiles;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
namespace Jalridex.Mddso.Api.Controllers;

[ApiController]
[Produces("application/json")]
[ApiVersion("1.0")]
[Route("api/[controller]")]
[Route("api/v{version:apiVersion}/[controller]")] // Versioned route
[Authorize(Policy = "HasAdministrativePrivileges")]
[Tags("Manage Scans")]
public partial class ScansController : ControllerBase
{

    private readonly ILogger<ScansController> logger;
    private readonly IMediator mediator;
    private readonly IEventBusService eventBusService;
    private readonly IScanScheduleExtension scanScheduleExtension;
    private readonly IScanResultHelper scanResultHelper;
    private readonly IStorageClient storageClient;
    private readonly IWorkflowRepository workflowRepository;
    private readonly IScanStatisticsRepository scanStatisticsRepository;
    /// <summary>
    /// Supplies the TenantId stamped on the events published by StopScan and sent by GetById.
    /// </summary>
    private readonly jalridex.mdss.eventbus.common.IEventBusTenantProvider tenantProvider;
    /// <summary>
    /// All collaborators arrive through dependency injection and are stored as given, with no null
    /// checks.
    /// </summary>
    public ScansController(ILogger<ScansController> logger,
        IMediator mediator,
        IEventBusService eventBusService,
        IScanScheduleExtension scanScheduleExtension,
        IScanResultHelper scanResultHelper,
        IStorageClient storageClient,
        IWorkflowRepository workflowRepository,
        IScanStatisticsRepository scanStatisticsRepository,
        jalridex.mdss.eventbus.common.IEventBusTenantProvider tenantProvider)
    {
        this.logger = logger;
        this.mediator = mediator;
        this.eventBusService = eventBusService;
        this.scanScheduleExtension = scanScheduleExtension;
        this.scanResultHelper = scanResultHelper;
        this.storageClient = storageClient;
        this.workflowRepository = workflowRepository;
        this.scanStatisticsRepository = scanStatisticsRepository;
        this.tenantProvider = tenantProvider;
    }


    /// <summary>
    /// Add or start a scan.
    /// </summary>
    /// <param name="startScanDto">Parameters to start a scan.</param>
    /// <param name="cancellationToken">CancellationToken to cancel running tasks.</param>
    [HttpPost]
    [EndpointSummary("Add or start a scan")]
    [Authorize(Policy = "HasActiveLicense")]
    public async Task<ActionResult<StartScanCommandResponse>> StartScan([Required][FromBody] StartScanDto startScanDto,
        CancellationToken cancellationToken = default)
    {
        // Throws OperationCanceledException before any work is done if the client has already
        // aborted the request.
        cancellationToken.ThrowIfCancellationRequested();

        // The DTO is copied field by field into the command. RepositoryReferences is copied into
        // the command's RepositoryReference property. A null WorkflowId falls back to the default
        // workflow constant, and the caller identity is taken from the controller's GetUserInfo
        // extension.
        var res = await mediator.Send(new StartScanCommandRequest
        {
            StorageId = startScanDto.StorageId,
            StorageName = startScanDto.StorageName,
            ScanType = startScanDto.ScanType,
            RepositoryId = startScanDto.RepositoryId,
            RepositoryName = startScanDto.RepositoryName,
            ProtocolType = startScanDto.ProtocolType,
            RepositoryReference = startScanDto.RepositoryReferences,
            Organization = startScanDto.Organization,
            Connection = startScanDto.Connection,
            PackageType = startScanDto.PackageType,
            RepositoryType = startScanDto.RepositoryType,
            WorkflowId = startScanDto.WorkflowId ?? WorkflowConstants.DefaultWorkflowId,
            UserInfo = this.GetUserInfo()
        }, cancellationToken);

        // The helper receives the handler response and the request type name and selects the HTTP
        // status itself.
        return ObjectResultHelper.GetObjectResult(res, nameof(StartScanCommandRequest));
    }

    /// <summary>
    ///     Uploads and scans files immediately.
    ///     Optional <c>jobName</c> labels the scan; if omitted, a name is generated automatically.
    /// </summary>
    [HttpPost("direct")]
    [EndpointSummary("Upload and scan a file immediately")]
    [Authorize(Policy = "HasActiveLicense")]
    [EndpointDescription("Uploads and scans files immediately. Optional 'jobName' labels the scan; if omitted, a name is generated automatically.")]
    public async Task<ActionResult<StartScanCommandResponse>> StartDirectScan(
        IFormFileCollection files,
        [FromForm] string workflowId,
        [FromForm] string metadata,
        [FromForm] string jobName,
        CancellationToken cancellationToken = default)
    {
        // Unlike StartScan, the body arrives as multipart form data, so model binding supplies the
        // file collection and the text fields.
        cancellationToken.ThrowIfCancellationRequested();

        // Files is a deferred LINQ Select. OpenReadStream runs only when the handler enumerates
        // the sequence, and a fresh stream is opened for each file on every enumeration. The ??
        // fallback applies only when the workflowId form field is absent (null), so an empty
        // string is forwarded unchanged.
        var res = await mediator.Send(new StartDirectScanCommandRequest
        {
            Files = files.Select(f =>
                new StartDirectScanCommandRequestFileInfo
                {
                    FileName = f.FileName,
                    FileSize = f.Length,
                    Stream = f.OpenReadStream()
                }),
            WorkflowId = workflowId ?? WorkflowConstants.DefaultWorkflowId,
            UserInfo = this.GetUserInfo(),
            Metadata = metadata,
            JobName = jobName
        }, cancellationToken);

        // The same helper as StartScan chooses the status, here keyed by the direct-scan request
        // name.
        return ObjectResultHelper.GetObjectResult(res, nameof(StartDirectScanCommandRequest));
    }

    /// <summary>
    /// Stop a scan
    /// </summary>
    /// <param name="id">The Scan ID</param>
    /// <param name="cancellationToken">CancellationToken to cancel running tasks</param>
    [HttpPost("{id}")]
    [ProducesResponseType(typeof(OkResult), (int)System.Net.HttpStatusCode.OK)]
    [EndpointSummary("Stop a scan")]
    public async Task<ActionResult<RpcResponse>> StopScan([Required] string id, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Unlike GetById, the id format is not checked here, so any string becomes the event's
        // ScanId.
        StopScanEvent eventToPublish = new StopScanEvent
        {
            TenantId = tenantProvider.TenantId,
            ScanId = id,
            UserInfo = this.GetUserInfo()
        };

        // If publishing throws, the exception propagates and the log line and the 200 below are
        // skipped.
        await eventBusService.Publish(eventToPublish, cancellationToken);

        // The log records only that the event was handed to the bus; the scan may still be
        // running.
        logger.LogInformation("StopScanEvent successfully sent");

        // Returns an empty 200 as soon as the event is published; no RpcResponse body is produced.
        return Ok();
    }

    /// <summary>
    /// Enumerate scan results
    /// </summary>
    /// <param name="scanProperties">Scan properties</param>
    /// <param name="cancellationToken">CancellationToken to cancel running tasks</param>
    [HttpGet]
    [EndpointSummary("Enumerate scan results")]
    public async Task<ActionResult<GetScansQueryResponse>> GetScans([FromQuery] ScanPropertiesDto scanProperties,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The query DTO is passed through untouched, so all filtering and paging rules live in the
        // handler.
        var response = await mediator.Send(new GetScansQueryRequest
        {
            ScanProperties = scanProperties
        }, cancellationToken);

        // NotFound is treated as success and returns 200 with whatever ScanResults holds.
        // Problem() yields a ProblemDetails body with status 500. MultiStatus or any other
        // unlisted value falls to the last arm, whose message includes the value.
        return response.Result switch
        {
            HandlerResponse.ResultType.Success or HandlerResponse.ResultType.NotFound
                => Ok(response.ScanResults),
            HandlerResponse.ResultType.Error or HandlerResponse.ResultType.InternalError
                => Problem("Unexpected error happened during listing the scan results"),
            _ => Problem($"Unexpected ResultType returned ({response.Result}) during listing the scan results")
        };
    }

    /// <summary>
    /// Enumerate all latest scan results
    /// </summary>
    /// <param name="scanProperties">Scan properties</param>
    /// <param name="cancellationToken">CancellationToken to cancel running tasks.</param>
    [HttpGet("latest")]
    [ProducesResponseType(typeof(IEnumerable<ScanResultDto>), (int)System.Net.HttpStatusCode.OK)]
    [ProducesResponseType(typeof(RpcResponse), (int)System.Net.HttpStatusCode.NotFound)]
    [EndpointSummary("Enumerate all latest scan results")]
    public async Task<ActionResult<IEnumerable<ScanResultDto>>> GetLatestScans([FromQuery] ScanPropertiesDto scanProperties,
        CancellationToken cancellationToken = default)
    {
        // The same check runs again inside GetScans; repeating it does no harm.
        cancellationToken.ThrowIfCancellationRequested();

        // Calls the GetScans action in-process rather than over HTTP, so the same query and the
        // same result-type mapping apply.
        var resultRaw = await GetScans(scanProperties, cancellationToken);
        // Problem() returns a plain ObjectResult, not an OkObjectResult, so a handler error from
        // GetScans surfaces here as 404. The 404 body is the whole ActionResult returned by
        // GetScans.
        if (resultRaw.Result is not OkObjectResult okResult)
        {
            return NotFound(resultRaw);
        }

        // A null value, or a value of an unexpected type, becomes an empty list. ToList
        // materializes the results once for both the count check and the helper.
        var rawScanResults = (okResult.Value as IEnumerable<ScanResultDto> ?? Array.Empty<ScanResultDto>()).ToList();

        // Returns early so the helper never receives an empty list.
        if (rawScanResults.Count == 0)
            return Ok(rawScanResults);

        // The helper receives the full result set and the same query properties and decides which
        // entries count as latest.
        var latestScanResults = scanResultHelper
            .GetLatestScans(scanStack: rawScanResults, scanProperties: scanProperties);

        return Ok(latestScanResults);
    }

    /// <summary>
    /// Enumerate all latest scan results by service ID
    /// </summary>
    /// <param name="serviceId">The service Id.</param>
    /// <param name="scanProperties">Scan properties</param>
    /// <param name="cancellationToken">CancellationToken to cancel running tasks.</param>
    [HttpGet("{serviceId}/latest")]
    [EndpointSummary("Enumerate all latest scan results by service ID")]
    public async Task<ActionResult<ScanResultDto>> GetLatestScansByServiceId([Required] string serviceId, [FromQuery] ScanPropertiesDto scanProperties,
        CancellationToken cancellationToken = default)
    {
        // Literal routes such as "latest" and "schedules" take precedence over parameter segments
        // in ASP.NET Core routing, so they never reach this action or GetById.
        cancellationToken.ThrowIfCancellationRequested();

        // The handler resolves the last scan for the service; the query properties are forwarded
        // as received.
        var response = await mediator.Send(new GetServiceLastScanQueryRequest
        {
            ScanProperties = scanProperties,
            ServiceId = serviceId
        }, cancellationToken);

        // Success, NotFound and MultiStatus all return 200 with ScanResults. Only Error and
        // InternalError, or an unlisted value, produce a 500 Problem that names the service id.
        return response.Result switch
        {
            HandlerResponse.ResultType.Success or HandlerResponse.ResultType.NotFound
                => Ok(response.ScanResults),
            HandlerResponse.ResultType.Error or HandlerResponse.ResultType.InternalError
                => Problem($"Unexpected error happened during listing the scan results for service ID:{serviceId}."),
            HandlerResponse.ResultType.MultiStatus
                => Ok(response.ScanResults),
            _ => Problem($"Unexpected ResultType returned ({response.Result}) during listing the scan results for service ID:{serviceId}.")
        };
    }


    /// <summary>
    /// Get scan results by scan id
    /// </summary>
    /// <param name="id">The Scan ID</param>
    /// <param name="cancellationToken">CancellationToken to cancel running tasks</param>
    [HttpGet("{id}")]
    [ProducesResponseType(typeof(ScanResultObject), (int)System.Net.HttpStatusCode.OK)]
    [ProducesResponseType(typeof(RpcResponse), (int)System.Net.HttpStatusCode.NotFound)]
    [EndpointSummary("Get scan results by scan ID")]
    public async Task<ActionResult<ScanResultObject>> GetById([Required] string id, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Validate that the id is a GUID or a numeric id
        if (string.IsNullOrWhiteSpace(id) || (!Guid.TryParse(id, out _) && !long.TryParse(id, out _)))
        {
            // For example, a GUID or "42" passes and "abc" is rejected here. "-5" also passes,
            // because long.TryParse accepts a sign.
            return BadRequest(new RpcResponse
            {
                Result = RpcResponse.ResultType.Error,
                ResponseMessage = $"The scan id provided '{id}' is invalid"
            });
        }

        // The response comes back as an RPC reply over the event bus. The filter carries only this
        // id, and ScansEntity selects which query the receiver runs.
        var scanDtos = await eventBusService.PublishRpc<GetScanEvent, GetScanEventRpcResponse>(new GetScanEvent
        {
            TenantId = tenantProvider.TenantId,
            Filter = new GetScanEventFilter
            {
                ScanId = [id]
            },
            QueryToCall = GetScanQueryToCall.ScansEntity
        }, cancellationToken);

        // Scans may be null, and if several entries come back only the first is used.
        var scanDto = scanDtos.Scans?.FirstOrDefault();

        if (scanDto == null)
        {
            return NotFound(new RpcResponse
            {
                Result = RpcResponse.ResultType.NotFound,
                ResponseMessage = $"Could not find scan with ID: {id}"
            });
        }

        // Converting the DTO into a composite gives access to the extended properties checked
        // below.
        var scanComposite = ScanCompositeBase.ConvertScanDtoToScanComposite(scanDto);

        // A scan without extended properties returns 400, not 404, even though the body's result
        // type is NotFound.
        if (scanComposite.ScanExtProps == null)
        {
            return BadRequest(new RpcResponse
            {
                Result = RpcResponse.ResultType.NotFound,
                ResponseMessage = $"Could not find scan metadata for ScanId: {id}"
            });
        }

        // Missing statistics fall back to ScanStatistics.Default, so the counts below come from
        // that default instead of failing the request.
        var scanStats = await scanStatisticsRepository.GetById(id, cancellationToken) ?? ScanStatistics.Default;

        // ProtocolType must parse, case-sensitively, from the stored string. A null or unknown
        // value throws ScanControllerException and aborts the request instead of returning a
        // response. Duration is the absolute difference between stop and start: a 10:00 start and
        // a 10:05 stop give 5 minutes, while a missing StopTime gives TimeSpan.Zero and sets
        // StopTime to its type's default. Null references, errors and license lists become "N/A",
        // an empty list and 0.
        var result = new ScanResultObject
        {
            ServiceId = scanComposite.StorageId,
            RepositoryId = scanComposite.ScanExtProps.RepositoryId,
            RepositoryName = scanComposite.ScanExtProps.RepositoryName,
            RepositoryType = scanComposite.ScanExtProps.RepositoryType,
            ProtocolType = Enum.TryParse<ProtocolType>(scanComposite.ScanExtProps?.ProtocolType, out var protocolType)
                ? protocolType
                : throw new ScanControllerException($"Failed to parse ProtocolType from Scan extension table for scan ID: {scanComposite.Id}"),
            Organization = scanComposite.ScanExtProps.Organization,
            Connection = scanComposite.ScanExtProps.Connection,
            PackageType = scanComposite.ScanExtProps.PackageType,
            ReferenceUsedForScanning = scanComposite.ScanExtProps.RepositoryReference ?? "N/A",
            ScanId = id,
            StartTime = scanComposite.StartTime,
            StopTime = scanComposite.StopTime ?? default,
            Duration = (scanComposite.StopTime - scanComposite.StartTime)?.Duration() ?? TimeSpan.Zero,
            VulnerabilityIssues = new VulnerabilityIssues
            {
                Critical = scanStats.Critical,
                High = scanStats.High,
                Low = scanStats.Low,
                Medium = scanStats.Medium,
                Unknown = scanStats.Unknown,
            },
            ScanStatus = scanComposite?.ScanningState ?? ScanningState.Unknown,
            DiscoveryStatus = scanComposite?.DiscoveryState ?? DiscoveryState.Unknown,
            BlockedLicensesCount = scanStats.BlockedLicenses?.Count ?? 0,
            Errors = scanComposite?.Errors ?? new List<string>(),
            FilesWithSecrets = scanStats.FilesWithSecrets,
            InfectedFiles = scanStats.InfectedFiles,
        };

        // Returns 200 with the assembled object; every failure path above returns earlier.
        return Ok(result);
    }

    /// <summary>
    /// Get scan overview by scan id
    /// </summary>
    /// <param name="id">The Scan ID</param>
    /// <param name="cancellationToken">CancellationToken to cancel running tasks.</param>
    [HttpGet("{id}/overview")]
    [EndpointSummary("Get scan overview by scan ID")]
    public async Task<ActionResult<IEnumerable<ScanResultDto>>> GetScanOverviewById([Required] string id, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Only the scan id is sent; the handler builds the overview.
        var response = await mediator.Send(new GetScanOverviewQueryRequest
        {
            Id = id
        }, cancellationToken);

        // NotFound returns a 200 whose body is an EmptyResult instance, not an executed empty
        // result. MultiStatus returns 200 like Success, and errors or unlisted values give a 500
        // Problem.
        return response.Result switch
        {
            HandlerResponse.ResultType.Success
                => Ok(response.ScanResults),
            HandlerResponse.ResultType.NotFound
                => Ok(new EmptyResult()),
            HandlerResponse.ResultType.Error or HandlerResponse.ResultType.InternalError
                => Problem($"Unexpected error happened during listing the scan results overview"),
            HandlerResponse.ResultType.MultiStatus
                => Ok(response.ScanResults),
            _ => Problem($"Unexpected ResultType returned ({response.Result}) during listing the scan results overview for scan ID:{id}.")
        };
    }


    /// <summary>
    /// Enumerate all scan results by repository id
    /// </summary>
    /// <param name="serviceId">The service Id.</param>
    /// <param name="repositoryId">The repository Id.</param>
    /// <param name="cancellationToken">CancellationToken to cancel running tasks</param>
    [HttpGet("{serviceId}/{repositoryId}")]
    [ProducesResponseType(typeof(IEnumerable<ScanResultDto>), (int)System.Net.HttpStatusCode.OK)]
    [EndpointSummary("Enumerate all scan results by repository ID")]
    public async Task<ActionResult<IEnumerable<ScanResultDto>>> GetScansByServiceAndRepositoryId(
        [Required] string serviceId, [Required] string repositoryId, CancellationToken cancellationToken = default)
    {

        // The cancellation token is only forwarded to the mediator; this action does not check it
        // first.
        var response = await mediator.Send(new GetScansByServiceAndRepoRequest
        {
            ServiceId = serviceId,
            RepositoryId = repositoryId
        }, cancellationToken);

        // Unlike GetScans, NotFound here becomes a real 404 carrying the handler's message. Error
        // and InternalError map to 500, and MultiStatus still returns 200.
        return response.Result switch
        {
            HandlerResponse.ResultType.Success
                => Ok(response.ScanResults),
            HandlerResponse.ResultType.MultiStatus
                => Ok(response.ScanResults),
            HandlerResponse.ResultType.NotFound
                => NotFound(new RpcResponse { Result = RpcResponse.ResultType.NotFound, ResponseMessage = response.ResponseMessage }),
            HandlerResponse.ResultType.Error
                => StatusCode(500, new RpcResponse { Result = RpcResponse.ResultType.Error, ResponseMessage = response.ResponseMessage }),
            HandlerResponse.ResultType.InternalError
                => StatusCode(500, new RpcResponse { Result = RpcResponse.ResultType.Error, ResponseMessage = response.ResponseMessage }),
            _ => StatusCode(500, new RpcResponse { Result = RpcResponse.ResultType.Error, ResponseMessage = "Unexpected error occurred" })
        };
    }

    /// <summary>
    /// Enumerate all scan schedules
    /// </summary>
    /// <param name="cancellationToken">CancellationToken to cancel running tasks.</param>
    [HttpGet("schedules")]
    [ProducesResponseType(typeof(IEnumerable<ScanSchedule>), (int)System.Net.HttpStatusCode.OK)]
    [EndpointSummary("Enumerate all scan schedules")]
    public async Task<ActionResult<GetScanSchedulesDto>> GetScanSchedules(CancellationToken cancellationToken = default)
    {
        // The "schedules" literal route wins over the "{id}" parameter route, so this path never
        // reaches GetById.
        cancellationToken.ThrowIfCancellationRequested();

        // Materialized once, so the schedules are fetched a single time for both the count check
        // and the loop.
        var scanSchedules = (await scanScheduleExtension.GetScanSchedules(cancellationToken)).ToList();

        if (scanSchedules.Count == 0)
        {
            // No schedules gives 200 with an empty DTO rather than 404.
            return Ok(new GetScanSchedulesDto { });
        }

        var dto = new GetScanSchedulesDto();

        foreach(var scanSchedule in scanSchedules)
        {
            // Stays null when AdditionalProperties is blank or unreadable, which leaves every
            // extension-derived field below null.
            ScanScheduleCompositeBase.ScanScheduleExtProps? scanScheduleExtProps = null;
            if (!string.IsNullOrWhiteSpace(scanSchedule.AdditionalProperties))
            {
                try
                {
                    // A JSON literal null also deserializes to null and takes the same all-null
                    // path.
                    scanScheduleExtProps = JsonSerializer.Deserialize<ScanScheduleCompositeBase.ScanScheduleExtProps>(scanSchedule.AdditionalProperties);
                }
                catch (Exception ex)
                {
                    // A malformed row is logged and still listed, so one bad schedule does not
                    // fail the whole response.
                    logger.LogWarning(ex, "Failed to deserialize AdditionalProperties for ScanSchedule Id {ScanScheduleId}", scanSchedule.Id);
                }
            }
            // OwnerId comes from the schedule's UserId, and RepositoryBranch is always set to null
            // here.
            dto.ScanSchedules.Add(new ScanScheduleDto
            {
                Id = scanSchedule.Id,
                Name = scanSchedule.Name,
                StorageId = scanSchedule.StorageId,
                OwnerId = scanSchedule.UserId,
                CreatedAt = scanSchedule.CreatedAt,
                NextScanTime = scanSchedule.NextScanTime,
                LastScanTime = scanSchedule.LastScanTime,
                WorkflowId = scanScheduleExtProps?.WorkflowId,
                WorkflowName = scanScheduleExtProps?.WorkflowName,
                StorageName = scanScheduleExtProps?.ServiceName,
                RepositoryId = scanScheduleExtProps?.RepositoryId,
                RepositoryName = scanScheduleExtProps?.RepositoryName,
                RepositoryType = scanScheduleExtProps?.RepositoryType,
                VendorType = scanScheduleExtProps?.VendorType,
                ProtocolType = scanScheduleExtProps?.ProtocolType,
                Organization = scanScheduleExtProps?.Organization,
                RepositoryUrl = scanScheduleExtProps?.RepositoryUrl,
                RepositoryReference = scanScheduleExtProps?.RepositoryReference,
                RepositoryBranch = null,
                RepositoryRevision = scanScheduleExtProps?.RepositoryRevision,
                ScanTargetPath = scanScheduleExtProps?.ScanTargetPath,
                Connection = scanScheduleExtProps?.Connection,
                PackageType = scanScheduleExtProps?.PackageType,
                TriggeredBy = scanScheduleExtProps?.TriggeredBy
            });
        }

        // Entries keep the order in which the schedule extension returned them.
        return Ok(dto);
    }

    /// <summary>
    /// Delete multiple scans by their scan ids
    /// </summary>
    /// <param name="scanIds">Array of scan ids to delete</param>
    /// <param name="cancellationToken">CancellationToken to cancel running tasks.</param>
    [HttpDelete]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(500)]
    [EndpointSummary("Delete multiple scans by their scan IDs")]
    public async Task<ActionResult> DeleteScans([FromBody][Required] List<string> scanIds,
        CancellationToken cancellationToken = default)
    {
        // With [ApiController], a missing or unbindable body is rejected with 400 during model
        // validation, so scanIds is non-null once the action runs.
        cancellationToken.ThrowIfCancellationRequested();

        // An empty array binds successfully and is rejected here with 400.
        if (scanIds.Count == 0)
        {
            return BadRequest(new RpcResponse
            {
                Result = RpcResponse.ResultType.Error,
                ResponseMessage = "The list of scan IDs cannot be null or empty."
            });
        }

        // The caller's identity goes with the ids so the handler knows who requested the deletion.
        var response = await mediator.Send(new DeleteScansCommandRequest
        {
            ScanIds = scanIds,
            UserInfo = this.GetUserInfo()
        }, cancellationToken);

        // NotFound maps to 500 here, unlike the read endpoints. MultiStatus returns 207 with a
        // Success result type, so a partly successful deletion is not reported as an error.
        return response.Result switch
        {
            HandlerResponse.ResultType.Success => Ok(new RpcResponse
            {
                Result = RpcResponse.ResultType.Success,
                ResponseMessage = response.ResponseMessage
            }),
            HandlerResponse.ResultType.NotFound => StatusCode(500, new RpcResponse
            {
                Result = RpcResponse.ResultType.Error, ResponseMessage = response.ResponseMessage
            }),
            HandlerResponse.ResultType.Error => StatusCode(500, new RpcResponse
            {
                Result = RpcResponse.ResultType.Error,
                ResponseMessage = response.ResponseMessage
            }),
            HandlerResponse.ResultType.InternalError => StatusCode(500, new RpcResponse
            {
                Result = RpcResponse.ResultType.Error,
                ResponseMessage = response.ResponseMessage
            }),
            HandlerResponse.ResultType.MultiStatus => StatusCode(207, new RpcResponse
            {
                Result = RpcResponse.ResultType.Success,
                ResponseMessage = response.ResponseMessage
            }),
            _ => StatusCode(500, new RpcResponse
            {
                Result = RpcResponse.ResultType.Error,
                ResponseMessage = "Unexpected error occurred"
            })
        };
    }

    /// <summary>
    /// Clean up historical scan results older than the specified time frame
    /// </summary>
    /// <param name="cleanupDto">Time frame for cleanup operation</param>
    /// <param name="cancellationToken">CancellationToken to cancel running tasks.</param>
    [HttpPost("cleanup")]
    [ProducesResponseType(200)]
    [ProducesResponseType(207)]
    [ProducesResponseType(400)]
    [ProducesResponseType(500)]
    [EndpointSummary("Clean up historical scan results older than the specified time frame")]
    public async Task<ActionResult<CleanupScansByTimeFrameCommandResponse>> CleanupScansByTimeFrame([FromBody][Required] CleanupScansByTimeFrameDto cleanupDto,
        CancellationToken cancellationToken = default)
    {
        // The cancellation check runs before the request is logged, so an aborted request leaves
        // no log line.
        cancellationToken.ThrowIfCancellationRequested();

        // Log the cleanup request
        logger.LogInformation("Cleanup scan request received for TimeFrame: {TimeFrame}", cleanupDto.TimeFrame);

        // The time frame is forwarded as received; any range or format rules are enforced in the
        // handler.
        var response = await mediator.Send(new CleanupScansByTimeFrameCommandRequest
        {
            TimeFrame = cleanupDto.TimeFrame,
            UserInfo = this.GetUserInfo()
        }, cancellationToken);

        // Success, MultiStatus (207) and the error cases return the handler's own response object.
        // NotFound is rewrapped as an RpcResponse with a 404, and an unlisted value gets a freshly
        // built Error response with a 500.
        return response.Result switch
        {
            HandlerResponse.ResultType.Success => Ok(response),
            HandlerResponse.ResultType.NotFound => NotFound(new RpcResponse
            {
                Result = RpcResponse.ResultType.NotFound,
                ResponseMessage = response.ResponseMessage
            }),
            HandlerResponse.ResultType.MultiStatus => StatusCode(207, response),
            HandlerResponse.ResultType.Error => StatusCode(500, response),
            HandlerResponse.ResultType.InternalError => StatusCode(500, response),
            _ => StatusCode(500, new CleanupScansByTimeFrameCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseMessage = "Unexpected error occurred during cleanup"
            })
        };
    }

    /// <summary>
    /// Enumerate files by scan id
    /// </summary>
    /// <param name="scanId">The scan Id.</param>
    /// <param name="page">The page</param>
    /// <param name="pageSize">The number of items in a page</param>
    /// <param name="search">Search text</param>
    /// <param name="includeArchives">Flag to include files criteria true|false, default false.</param>
    /// <param name="includePackages">Flag to include packages true|false, default false.</param>
    /// <param name="cancellationToken">CancellationToken to cancel running tasks.</param>
    [HttpGet("{scanId}/files")]
    [ProducesResponseType(typeof(IEnumerable<jalridex.mdss.database.common.File>), (int)System.Net.HttpStatusCode.OK)]
    [ProducesResponseType((int)System.Net.HttpStatusCode.NotFound)]
    [EndpointSummary("Enumerate files by scan ID")]
    public async Task<ActionResult<GetFilesDto>> EnumerateFilesByScanId(
        [Required] string scanId,
        [FromQuery] int? page = null,
        [FromQuery] int? pageSize = null,
        [FromQuery] string? search = null, 
        [FromQuery] bool? includeArchives = null,
        [FromQuery] bool? includePackages = null,
        CancellationToken cancellationToken = default)
    {
        // Every query parameter is optional, and absent values are normalized below before the
        // query is sent.
        cancellationToken.ThrowIfCancellationRequested();

        // Page arrives 1-based and is converted to 0-based for the handler: page=1 becomes 0 and
        // page=3 becomes 2, while a missing page stays null. page=0 is passed on as -1. Missing
        // include flags default to false.
        var result = await mediator.Send(new GetFilesByScanIdQuery
        {
            Page = page == null ? null : page - 1,
            PageSize = pageSize,
            ScanId = scanId,
            Search = search,
            IncludeArchives = includeArchives ?? false,
            IncludePackages = includePackages ?? false
        }, cancellationToken);

        // The extension (shown elsewhere) chooses the status code, and this lambda shapes the
        // success body. Count and BlockedFiles each enumerate Files separately and describe only
        // the returned page: five files with two blocked give Count 5 and BlockedFiles 2.
        return this.ReturnStatusCodesForHandlerResponse(result, r => new GetFilesDto
        {
            HasMoreItems = r.HasMoreItems,
            Count = r.Files.Count(),
            Files = r.Files,
            BlockedFiles = r.Files.Count(f => f.Blocked)
        });
    }

    /// <summary>
    /// Get the core result of a file by its scan result id
    /// </summary>
    /// <param name="scanResultId">The scan result id</param>
    /// <param name="cancellationToken">CancellationToken to cancel running tasks.</param>
    [HttpGet("{scanResultId}/core-result")]
    [Produces("application/json")]
    [EndpointSummary("Get the core result of a file by its scan result ID")]
    public async Task<ActionResult<CoreScanResultRest>> GetFileCoreResult(
        [Required] string scanResultId,
        CancellationToken cancellationToken = default)
    {
        // Cancellation is checked before the lookup is sent to the handler.
        cancellationToken.ThrowIfCancellationRequested();

        // The lookup uses the scan result id, not the scan id, so this route takes a different
        // identifier from the scan-level routes.
        var result = await mediator.Send(new GetFileCoreResultQuery
        {
            ScanResultId = scanResultId
        }, cancellationToken);

        // On success the body is the handler's CoreScanResult object itself, with no extra
        // wrapper.
        return this.ReturnStatusCodesForHandlerResponse(result, r => r.CoreScanResult);
    }

    /// <summary>
    /// Get the core results of files in an archive by their scan result id
    /// </summary>
    /// <param name="scanResultId">The scan result id</param>
    /// <param name="count">The number of files to return</param>
    /// <param name="offset">The offset to start from</param>
    /// <param name="cancellationToken">CancellationToken to cancel running tasks.</param>
    [HttpGet("{scanResultId}/archive")]
    [Produces("application/json")]
    [EndpointSummary("Get the core results of files in an archive by their scan result ID")]
    public async Task<ActionResult<GetFilesInArchiveDto>> GetFilesInArchive(
        [Required] string scanResultId,
        [FromQuery] int count,
        [FromQuery] int offset,
        CancellationToken cancellationToken)
    {
        // count and offset are forwarded unchanged, with none of the 1-based conversion applied to
        // page in the files endpoint. This action does not check cancellation before sending.
        var result = await mediator.Send(new GetFilesInArchiveQuery
        {
            ScanResultId = scanResultId,
            Count = count,
            Offset = offset
        }, cancellationToken);

        // Only the results and the HasMore flag are copied into the response DTO; the status code
        // comes from the shared extension.
        return this.ReturnStatusCodesForHandlerResponse(result, r => new GetFilesInArchiveDto
        {
            CoreScanResults = r.CoreScanResults,
            HasMore = r.HasMore,
        });
    }


    /// <summary>
    /// Get vulnerability trend details with per-CVE granularity
    /// </summary>
    /// <param name="interval">The time interval for each trend period</param>
    /// <param name="periods">The number of time periods to retrieve</param>
    /// <param name="cancellationToken">CancellationToken to cancel running tasks.</param>
    [HttpGet("vulnerability-trends/details")]
    [ProducesResponseType(typeof(List<VulnerabilityTrendDetailPeriod>), (int)System.Net.HttpStatusCode.OK)]
    [ProducesResponseType((int)System.Net.HttpStatusCode.InternalServerError)]
    [EndpointSummary("Get per-CVE new/fixed details for each trend period")]
    public async Task<ActionResult<List<VulnerabilityTrendDetailPeriod>>> GetVulnerabilityTrendDetails(
        [FromQuery] TrendInterval interval = TrendInterval.Daily,
        [FromQuery] int periods = 4,
        CancellationToken cancellationToken = default)
    {
        // The defaults apply when the query omits them: daily intervals over 4 periods.
        cancellationToken.ThrowIfCancellationRequested();

        // periods is not range-checked here, so zero or negative values reach the handler
        // unchanged.
        var response = await mediator.Send(new GetVulnerabilityTrendDetailsQueryRequest
        {
            Interval = interval,
            Periods = periods
        }, cancellationToken);

        // Any result other than Success, NotFound included, collapses into one generic 500
        // Problem. The handler's own message is not returned to the caller.
        return response.Result switch
        {
            HandlerResponse.ResultType.Success => Ok(response.Periods),
            _ => Problem("An error occurred while fetching vulnerability trend details.")
        };
    }

    /// <summary>
    /// Response body for GetFilesInArchive. Both members are required and init-only, so they must
    /// be set in the object initializer and cannot change afterwards.
    /// </summary>
    public class GetFilesInArchiveDto
    {
        /// <summary>
        /// Holds the core results for the requested slice of files in the archive, as returned by
        /// the handler.
        /// </summary>
        public required List<CoreScanResultRestDto> CoreScanResults { get; init; }

        /// <summary>
        /// Tells the caller whether further entries exist beyond the requested count and offset.
        /// </summary>
        public required bool HasMore { get; init; }
    }
}
