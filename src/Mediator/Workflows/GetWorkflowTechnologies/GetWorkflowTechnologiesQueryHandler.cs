/*
 * Reports SBOM, DLP and MetaScan status for a workflow by asking the engine-status endpoint of its
 * first scan instance. Handle loads the workflow, fetches its scan configuration through the
 * helper, takes the pool's first instance, and calls the status client with that instance's URL
 * and API key. A missing workflow or instance gives NotFound. A failed configuration lookup gives
 * NotFound or Error, depending on the RPC result. A failed status call still gives Success, with
 * every status set to Unknown. On success, each module is resolved separately from the returned
 * engine list by matching EngineType against the constants.
 */
namespace Jalridex.Mddso.Api.Mediator.Workflows.GetWorkflowTechnologies;

using Microsoft.Extensions.Logging;

using MediatR;

using EventBus.Events.ScanConfiguration.RpcResponses;

using Dtos.Workflow;
using Dtos.MdCore;

using global::Mddso.Common.Data.Repositories;

using Helpers.ScanHelpers;
using Helpers.CoreEngines;

/// <summary>
/// Technologies is null-forgiven and stays null on every non-Success response.
/// </summary>
public sealed class GetWorkflowTechnologiesQueryResponse : HandlerResponse
{
    public WorkflowTechnologiesDto Technologies { get; init; } = null!;
}

public class GetWorkflowTechnologiesQueryHandler : IRequestHandler<GetWorkflowTechnologiesQuery, GetWorkflowTechnologiesQueryResponse>
{
    private readonly IWorkflowRepository _workflowRepository;
    private readonly IScanConfigurationHelper _scanConfigurationHelper;
    private readonly IMdCoreEnginesStatusClient _enginesStatusClient;
    private readonly ILogger<GetWorkflowTechnologiesQueryHandler> _logger;

    /// <summary>
    /// These are matched against EngineType: dlp and sbom ignore case, while av must match exactly.
    /// </summary>
    private const string DlpEngine = "dlp";
    private const string SbomEngine = "sbom";
    private const string MetaScanEngine = "av";

    public GetWorkflowTechnologiesQueryHandler(
        IWorkflowRepository workflowRepository,
        IScanConfigurationHelper scanConfigurationHelper,
        IMdCoreEnginesStatusClient enginesStatusClient,
        ILogger<GetWorkflowTechnologiesQueryHandler> logger)
    {
        _workflowRepository = workflowRepository;
        _scanConfigurationHelper = scanConfigurationHelper;
        _enginesStatusClient = enginesStatusClient;
        _logger = logger;
    }

    public async Task<GetWorkflowTechnologiesQueryResponse> Handle(GetWorkflowTechnologiesQuery request, CancellationToken cancellationToken)
    {
        // Throws before any database or remote call if cancellation has already been requested.
        cancellationToken.ThrowIfCancellationRequested();

        // Fetch workflow from database.
        var workflow = await _workflowRepository.GetById(request.WorkflowId, cancellationToken);
        if (workflow == null)
        {
            return new GetWorkflowTechnologiesQueryResponse
            {
                Result = HandlerResponse.ResultType.NotFound,
                ResponseMessage = $"Could not find workflow with id: {request.WorkflowId}",
            };
        }

        // Fetch scan configuration from remote service.
        GetSingleScanConfigurationResponse scanConfigResponse =
            await _scanConfigurationHelper.PublishGetSingleScanConfigurationByIdAsync(workflow.ScanConfigurationId, cancellationToken);
        // A result of Ok with a null ScanConfiguration is also treated as a failure, and it maps
        // to Error because the result is not NotFound.
        if (scanConfigResponse.Result != jalridex.mdss.eventbus.common.RpcResponse.ResultType.Ok || scanConfigResponse.ScanConfiguration == null)
        {
            var scanConfigResultType = scanConfigResponse.Result == jalridex.mdss.eventbus.common.RpcResponse.ResultType.NotFound
                                        ? HandlerResponse.ResultType.NotFound
                                        : HandlerResponse.ResultType.Error;

            return new GetWorkflowTechnologiesQueryResponse
            {
                Result = scanConfigResultType,
                ResponseMessage = scanConfigResponse.ResponseMessage ?? $"Could not retrieve scan configuration {workflow.ScanConfigurationId} for workflow {request.WorkflowId}",
            };
        }

        // Only the first instance is consulted, and any other instances in the pool are ignored.
        var scanInstance = scanConfigResponse.ScanConfiguration.ScanPool.ScanInstances.FirstOrDefault();
        if (scanInstance == null)
        {
            return new GetWorkflowTechnologiesQueryResponse
            {
                Result = HandlerResponse.ResultType.NotFound,
                ResponseMessage = $"No scan instances configured for scan pool {scanConfigResponse.ScanConfiguration.ScanPoolId}",
            };
        }

        MdCoreEnginesStatusResult engineStatusResult =
                    await _enginesStatusClient.Get(scanInstance.Url, scanInstance.ApiKey, cancellationToken);
        // The all-Unknown result returned here looks the same to callers as a reply that lists
        // none of the three engine types. Only the warning log tells the two cases apart.
        if (engineStatusResult.Result != MdCoreEnginesStatusResult.ResultType.Success)
        {
            _logger.LogWarning(
                "Fetching MDCore modules call failed for workflow {WorkflowId} (scan instance {ScanInstanceUrl}): {Result} {Message}",
                request.WorkflowId, scanInstance.Url, engineStatusResult.Result, engineStatusResult.Message);

            // Return unknown state for all rather than error.
            return new GetWorkflowTechnologiesQueryResponse
            {
                Result = HandlerResponse.ResultType.Success,
                Technologies = new WorkflowTechnologiesDto
                {
                    Sbom = TechnologyStatusDto.Unknown,
                    MetaScan = TechnologyStatusDto.Unknown,
                    Dlp = TechnologyStatusDto.Unknown,
                },
            };
        }

        return new GetWorkflowTechnologiesQueryResponse
        {
            Result = HandlerResponse.ResultType.Success,
            Technologies = GetCoreModulesFromEngines(engineStatusResult.Engines),
        };
    }

    /// <summary>
    /// Each module is resolved independently over the same engine list, so one engine could in
    /// principle count toward more than one module.
    /// </summary>
    private static WorkflowTechnologiesDto GetCoreModulesFromEngines(IReadOnlyList<MdCoreEngineDto> engines)
    {
        return new WorkflowTechnologiesDto
        {
            Sbom = ResolveModule(engines, e => string.Equals(e.EngineType, SbomEngine, StringComparison.OrdinalIgnoreCase)),
            Dlp = ResolveModule(engines, e => string.Equals(e.EngineType, DlpEngine, StringComparison.OrdinalIgnoreCase)),
            MetaScan = ResolveModule(engines, e => !string.IsNullOrWhiteSpace(e.EngineType) && e.EngineType == MetaScanEngine),
        };
    }

    /// <summary>
    /// Resolves a single module's enabled/disabled state from engines matching the predicate.
    /// Returns Unknown if no matching engine is found, so an engine's absence from the
    /// payload isn't treated the same as the engine being explicitly disabled.
    /// </summary>
    private static TechnologyStatusDto ResolveModule(IReadOnlyList<MdCoreEngineDto> engines, Func<MdCoreEngineDto, bool> predicate)
    {
        // Example: engines [dlp with Active false and State "standby", dlp with State
        // "Production"] give two matches. The second is active, so the result is Enabled. With
        // only the first, the result is Disabled.
        var matching = engines.Where(predicate).ToList();
        if (matching.Count == 0)
        {
            // Could be unknown whether the module is enabled or disabled.
            return TechnologyStatusDto.Unknown;
        }

        // One active matching engine is enough for Enabled, whatever the others report.
        return matching.Any(IsActive) ? TechnologyStatusDto.Enabled : TechnologyStatusDto.Disabled;
    }

    /// <summary>
    /// Determines whether an engine counts as active: either its Active flag is set,
    /// or its state string reads "active" or "production".
    /// </summary>
    private static bool IsActive(MdCoreEngineDto engine)
    {
        // Active is compared with true, so both null and false fall through to the state check.
        if (engine.Active == true)
        {
            return true;
        }

        // The state comparison ignores case, so "Production" counts as active, while any other
        // state string such as "standby" counts as inactive.
        return !string.IsNullOrWhiteSpace(engine.State) &&
               (engine.State.Equals("active", StringComparison.OrdinalIgnoreCase) ||
                engine.State.Equals("production", StringComparison.OrdinalIgnoreCase));
    }
}
