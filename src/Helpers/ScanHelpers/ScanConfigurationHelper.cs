/*
 * Sends scan-configuration requests as RPC events on the event bus and reads their replies, for
 * scan pools and the scan instances in them. Every event carries the TenantId of the current
 * tenant provider and is awaited through the event bus service. A default configuration is
 * recognised by a fixed name and user agent pair, the same pair AddDefaultScanConfiguration
 * writes. The cleanup methods first fetch a pool's configurations and then delete them one at a
 * time through DeleteSingleScanConfiguration. ShouldAddDefaultScanConfiguration weighs the pool's
 * current state against the rule list of one scan instance.
 */
using Mddso.Common.Logging;
using Mddso.Common.Logging.Models;
using Jalridex.Mddso.Api.Controllers;
using Jalridex.Mddso.Api.Dtos.MdCore;
using Jalridex.Mddso.Api.Dtos.ScanConfiguration;
using Jalridex.Mddso.Api.Dtos.ScanPool;
using Jalridex.Mddso.Api.Dtos.ScanPool.Type;
using Jalridex.Mddso.Api.EventBus;
using Jalridex.Mddso.Api.EventBus.Events.ScanConfiguration;
using Jalridex.Mddso.Api.EventBus.Events.ScanConfiguration.RpcResponses;
using Jalridex.Mddso.Api.EventBus.Events.ScanInstance.Filters;
using Jalridex.Mddso.Api.Helpers.CoreRules;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using Microsoft.Extensions.Logging;

namespace Jalridex.Mddso.Api.Helpers.ScanHelpers;

public class ScanConfigurationHelper : IScanConfigurationHelper
{
    private readonly IEventBusService eventBusService;
    private readonly IScanPoolHelper scanPoolHelper;
    private readonly IScanInstanceRulesRetriever scanInstanceRulesRetriever;
    private readonly IAuditLogger auditLogger;
    private readonly IEventBusTenantProvider tenantProvider;
    /// <summary>
    /// The logger uses the controller's type as its category, so entries written here appear under
    /// the controller's log category.
    /// </summary>
    private readonly ILogger<ScanConfigurationsController> logger;

    /// <summary>
    /// The Name and UserAgent literals set here must stay equal to the ones IsDefaultConfiguration
    /// checks. If they drift apart, the created configuration is no longer seen as default:
    /// GetDefaultScanConfiguration misses it and DeleteInvalidScanConfigurations may delete it. The
    /// single rule name matches the one IsDefaultScanConfigurationOnScanInstance looks for on an
    /// instance.
    /// </summary>
    public async Task<RpcResponse> AddDefaultScanConfiguration(string id, UserInfo userInfo, CancellationToken cancellationToken)
    {
        // Checking before the event is built means no RPC is published once cancellation has been
        // requested.
        cancellationToken.ThrowIfCancellationRequested();

        var addScanConfigurationEvent = new AddScanConfigurationEvent()
        {
            TenantId = tenantProvider.TenantId,
            ScanConfiguration = new AddScanConfigurationEventDto()
            {
                Name = "Default Scan Configuration",
                ScanPoolId = id,
                Rules = ["MetaDefender Software Supply Chain"],
                UserAgent = "mdssc",
                ScanProcessFlow = ScanProcessFlowDto.Unpacking,
                Filters = new AddFiltersDto()
            },
            UserInfo = userInfo
        };

        return await eventBusService.PublishRpc<AddScanConfigurationEvent, AddScanConfigurationResponse>(addScanConfigurationEvent, cancellationToken);
    }

    public async Task<RpcResponse> DeleteSingleScanConfiguration(string id, UserInfo userInfo, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var deleteScanConfigurationEvent = new DeleteScanConfigurationEvent()
        {
            TenantId = tenantProvider.TenantId,
            ScanConfigurationId = id,
            UserInfo = userInfo
        };

        // The reply is returned unchanged, so the caller must inspect Result; the log line below
        // runs whether or not the delete succeeded.
        var response = await eventBusService.PublishRpc<DeleteScanConfigurationEvent, DeleteScanConfigurationResponse>(deleteScanConfigurationEvent, cancellationToken);

        logger.LogInformation("DeleteWorkflowEvent successfully sent");
        return response;
    }

    /// <summary>
    /// Deletes all scan configurations associated with the specified scan pool.
    /// </summary>
    /// <param name="scanPoolId">The unique identifier of the scan pool for which leftover scan configurations should be deleted.</param>
    /// <param name="userInfo">The user information associated with the deletion request, such as user roles, email, etc.</param>
    /// <param name="cancellationToken">A token to monitor for cancellation requests.</param>
    /// <returns>A task that represents the asynchronous operation.</returns>
    public async Task<RpcResponse> DeleteLeftoverScanConfigurations(string scanPoolId, UserInfo userInfo, CancellationToken cancellationToken)
    {
        // Deletion stops at the first failure, and earlier deletions are not rolled back. For
        // example, with three configurations where the second fails, the first is gone, the third
        // is untouched, and a Failed response names the second's id.
        cancellationToken.ThrowIfCancellationRequested();

        var scanConfigurationsResponse = await GetScanConfigurationResponse(scanPoolId, cancellationToken);

        // A null list is treated as empty, so a pool with no configurations yields the Success
        // response below.
        foreach (var scanConfiguration in scanConfigurationsResponse.ScanConfigurations ?? [])
        {
            var deleteResponse = await DeleteSingleScanConfiguration(scanConfiguration.Id, userInfo, cancellationToken);

            if (deleteResponse.Result != RpcResponse.ResultType.Success)
            {
                return new RpcResponse()
                {
                    Result = RpcResponse.ResultType.Failed,
                    ResponseKey = "REST_API_MSG_FAILED_TO_DELETE_SCAN_CONFIGURATION",
                    ResponseMessage = $"Failed to delete scan configuration with id: {scanConfiguration.Id}." + " Error: " + deleteResponse.ResponseMessage
                };
            }
        }

        return new RpcResponse()
        {
            Result = RpcResponse.ResultType.Success,
            ResponseMessage = "All leftover scan configurations deleted successfully."
        };
    }

    /// <summary>
    /// Filters only on ScanPoolId, so the reply lists every configuration attached to that pool.
    /// </summary>
    public async Task<GetMultipleScanConfigurationResponse?> GetScanConfigurationResponse(string id, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var scanConfigurationsResponse = await eventBusService.PublishRpc<GetMultipleScanConfigurationsEvent, GetMultipleScanConfigurationResponse>(new()
        {
            TenantId = tenantProvider.TenantId,
            MultipleScanConfigurationsFilter = new MultipleScanConfigurationsFilter()
            {
                ScanPoolId = id
            }
        }, cancellationToken);

        return scanConfigurationsResponse;
    }

    /// <summary>
    /// Issues one RPC per pool, in the order the pools are listed, and returns the first default
    /// found across all of them. It returns null when no pool holds one, so the cost grows with the
    /// number of pools.
    /// </summary>
    public async Task<ScanConfigurationDto?> GetDefaultScanConfiguration(CancellationToken cancellationToken)
    {
        var scanPoolResponse = await scanPoolHelper.GetMultipleScanPoolRpcResponse(false, cancellationToken);
        logger.LogInformation("GetMultipleScanPoolsEvent sent");

        foreach (var scanPool in scanPoolResponse ?? [])
        {
            var scanConfigurationsResponse = await GetScanConfigurationResponse(scanPool.Id, cancellationToken);

            foreach (var scanConfiguration in scanConfigurationsResponse.ScanConfigurations ?? [])
            {
                if (IsDefaultConfiguration(scanConfiguration))
                {
                    return scanConfiguration;
                }
            }
        }

        return null;
    }

    public async Task<List<ScanConfigurationDto>> GetDefaultCloudConfigurations(CancellationToken cancellationToken)
    {
        // Takes the first pool that is both flagged default and of the cloud type. A missing pool
        // list also ends in the empty result.
        var defaultCloudPool = (await scanPoolHelper.GetMultipleScanPoolRpcResponse(false, cancellationToken))?
            .FirstOrDefault(pool => pool.IsDefault && pool.ScanPoolType == ScanPoolTypeDto.MdCloud);

        if (defaultCloudPool == null)
        {
            return [];
        }

        // Fetches configurations without a pool filter and narrows them locally by the chosen
        // pool's id. It falls back to an empty list when the reply or its list is null.
        var response = await PublishGetAllScanConfigurationsAsync(cancellationToken);
        return response?.ScanConfigurations?
            .Where(config => config.ScanPoolId == defaultCloudPool.Id)
            .ToList() ?? [];
    }

    /// <summary>
    /// Visits each instance of the pool and fetches its rules. A configuration whose first rule
    /// name is missing from that instance's rules is deleted unless it is the default. Instances
    /// whose rule list is null are skipped. Example: configuration A uses r1 and B uses r2;
    /// instance 1 offers only r1, so B is deleted, and instance 2 offers only r2, so A is deleted.
    /// To survive, a configuration must match every instance that returned rules.
    /// </summary>
    public async Task DeleteInvalidScanConfigurations(string scanPoolId, UserInfo userInfo, AuditUser auditUser, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var scanConfigurationsList = (await GetScanConfigurationResponse(scanPoolId, cancellationToken)).ScanConfigurations;

        var enabledScanPool = await scanPoolHelper.GetSingleScanPoolRpcResponse(scanPoolId, false, cancellationToken);

        var scanInstances = enabledScanPool?.ScanInstances ?? [];

        foreach (var scanInstance in scanInstances)
        {
            var fetchedRules = await scanInstanceRulesRetriever.Get(scanInstance.ApiKey, scanInstance.Url, cancellationToken);

            if (fetchedRules.Rules is not null)
            {
                var scanInstanceRules = fetchedRules.Rules.Select(rule => rule.Name);

                // Only the first entry of each configuration's Rules is compared against the
                // instance's rule names.
                var scanConfigurationsToDelete = scanConfigurationsList?.FindAll(scanConfiguration => !scanInstanceRules.Contains(scanConfiguration.Rules.First()));

                foreach (var scanConfiguration in scanConfigurationsToDelete ?? [])
                {
                    if (!IsDefaultConfiguration(scanConfiguration))
                    {
                        // A failed delete is only logged. The audit entry and the removal below
                        // still happen, and the loop goes on.
                        var deleteResponse = await DeleteScanConfigurationById(scanConfiguration.Id, userInfo, cancellationToken);
                        if (deleteResponse.Result != RpcResponse.ResultType.Success)
                        {
                            logger.LogError("Failed to delete scan configuration from ScanPool with id: {id}", deleteResponse.ResponseMessage);
                        }

                        await auditLogger.Log(LogLevel.Information, LogType.ScanConfigurationDelete, auditUser, $"Scan configuration removed because it was missing from the following scan instance: {scanInstance.Url}", cancellationToken);

                        // Removing the configuration from the shared list keeps later instances
                        // from deleting and auditing it a second time. FindAll built a separate
                        // list, so removing from the source list while iterating is allowed.
                        scanConfigurationsList?.Remove(scanConfiguration);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Both the name and the user agent must match, and a null configuration counts as not default.
    /// </summary>
    private static bool IsDefaultConfiguration(ScanConfigurationDto scanConfiguration) =>
        scanConfiguration is not null && scanConfiguration.Name == "Default Scan Configuration"
                    && scanConfiguration.UserAgent == "mdssc";

    /// <summary>
    /// Adds only a cancellation check in front of DeleteSingleScanConfiguration.
    /// </summary>
    private async Task<RpcResponse> DeleteScanConfigurationById(string id, UserInfo userInfo, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var deleteResponse = await DeleteSingleScanConfiguration(id, userInfo, cancellationToken);
        return deleteResponse;
    }

    /// <summary>
    /// Gives three outcomes. A retrieval that is not Success returns false with the retriever's
    /// message, or a fallback message. Success with null Rules is reported as unreachable.
    /// Otherwise the result is true only when some rule carries the default rule name, and the
    /// message is null in that case.
    /// </summary>
    private async Task<(bool IsDefault, string ErrorMessage)> IsDefaultScanConfigurationOnScanInstance(string apiKey, string url, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var scanInstanceRulesResult = await scanInstanceRulesRetriever.Get(apiKey, url, cancellationToken);

        if (scanInstanceRulesResult.Result != ScanInstanceRulesResult.ResultType.Success)
        {
            logger.LogError("{Result}: Failed to get data for scan instance {ScanInstanceUrl}",
                scanInstanceRulesResult.Result, url);
            return (false, scanInstanceRulesResult.Message ?? $"Failed to get rules from the scan instance at '{url}'.");
        }

        if (scanInstanceRulesResult.Rules == null)
        {
            logger.LogWarning("Scan instance with url {ScanInstanceUrl} is unreachable.", url);
            return (false, $"The scan instance at '{url}' is unreachable.");
        }

        var hasDefault = scanInstanceRulesResult.Rules.Any(rule => rule.Name == "MetaDefender Software Supply Chain");
        return hasDefault
            ? (true, null)
            : (false,
                "The default scan rule 'MetaDefender Software Supply Chain' was not found on the scan instance. " +
                "If this rule is configured in MetaDefender Core to require an API key, " +
                "please ensure that a valid API key is provided.");
    }

    /// <summary>
    /// A null list counts as no default. Each DTO decides for itself through
    /// IsDefaultScanConfigurationPresent with the pool id; IsDefaultConfiguration is not used here.
    /// </summary>
    private async Task<bool> IsDefaultScanConfigurationOnScanPoolAsync(string id, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var defaultScanConfigurationForScanPool = await GetScanConfigurationResponse(id, cancellationToken);
        return defaultScanConfigurationForScanPool.ScanConfigurations != null && defaultScanConfigurationForScanPool.ScanConfigurations.Exists(scanConfiguration => scanConfiguration.IsDefaultScanConfigurationPresent(id));
    }

    /// <summary>
    /// Determines whether a default scan configuration should be added to the specified scan pool.
    /// </summary>
    /// <param name="scanPoolId">The unique identifier of the scan pool.</param>
    /// <param name="apiKey">The API key used to authenticate with the scan instance.</param>
    /// <param name="url">The URL of the scan instance.</param>
    /// <param name="cancellationToken">A token to monitor for cancellation requests.</param>
    /// <returns>
    /// A task that returns the check result, telling whether and when a default scan configuration
    /// should be added, or why the scan instance is invalid.
    /// </returns>
    public async Task<IScanConfigurationHelper.DefaultScanConfigurationCheck> ShouldAddDefaultScanConfiguration(string scanPoolId, string apiKey, string url, CancellationToken cancellationToken)
    {
        // Both lookups below always run before any branch is taken, so the instance's rules are
        // fetched even when the pool's state alone would decide.
        cancellationToken.ThrowIfCancellationRequested();

        var scanPool = await scanPoolHelper.GetSingleScanPoolRpcResponse(scanPoolId, false, cancellationToken);
        // The count is null when the pool is not found. Null equals neither 0 nor 1, so such a
        // pool falls through to ShouldNotAdd.
        int? scanPoolInstancesCount = scanPool?.ScanInstances.Count();
        bool doesScanPoolHaveDefault = await IsDefaultScanConfigurationOnScanPoolAsync(scanPoolId, cancellationToken);

        var defaultOnScanInstance = await IsDefaultScanConfigurationOnScanInstance(apiKey, url, cancellationToken);

        // Decision table: pool has a default but the instance lacks the rule gives
        // InvalidScanInstance with the instance's message. No default and the instance has the
        // rule gives Add for 0 instances and AddAtUpdate for 1. Two or more instances, or any
        // other case, gives ShouldNotAdd.
        if (doesScanPoolHaveDefault)
        {
            if (!defaultOnScanInstance.IsDefault)
            {
                return new(IScanConfigurationHelper.ResultType.InvalidScanInstance, defaultOnScanInstance.ErrorMessage);
            }
        }
        else if (defaultOnScanInstance.IsDefault)
        {
            if (scanPoolInstancesCount == 0)
            {
                //Default Scan Configuration isn't present, empty scanpool and new instance provides it -> Add is needed
                return new(IScanConfigurationHelper.ResultType.Add, null);
            }

            if (scanPoolInstancesCount == 1)
            {
                //Default Scan Configuration isn't present, first scan instance provides it -> Add is needed
                return new(IScanConfigurationHelper.ResultType.AddAtUpdate, null);
            }
        }

        //Default Scan Configuration is already present, or it can't be provided at this point -> Add isn't needed
        return new(IScanConfigurationHelper.ResultType.ShouldNotAdd, null);
    }

    /// <summary>
    /// Both null gives true, exactly one null gives false, and otherwise the comparison is
    /// order-sensitive: ["a","b"] against ["b","a"] is false.
    /// </summary>
    public bool RulesAreEqual(IEnumerable<string> existingRules, IEnumerable<string> requestRules)
    {
        if (existingRules is null || requestRules is null) return existingRules is null && requestRules is null;
        return existingRules.SequenceEqual(requestRules);
    }

    /// <summary>
    /// Name and ScanPoolId are compared ordinally and case-sensitively, and two null values count
    /// as equal. The UserAgent clause also treats two nulls as equal and one null as a mismatch.
    /// </summary>
    public bool HasSameCompositeKey(ScanConfigurationDto existing, AddScanConfigurationDto request)
    {
        return string.Equals(existing.Name, request.Name, StringComparison.Ordinal) && string.Equals(existing.ScanPoolId, request.ScanPoolId, StringComparison.Ordinal) && (existing.UserAgent == request.UserAgent || (existing.UserAgent is not null && request.UserAgent is not null && string.Equals(existing.UserAgent, request.UserAgent, StringComparison.Ordinal)));
    }

    /// <summary>
    /// Sets no pool id, unlike GetScanConfigurationResponse; GetDefaultCloudConfigurations narrows
    /// this result itself.
    /// </summary>
    public Task<GetMultipleScanConfigurationResponse> PublishGetAllScanConfigurationsAsync(CancellationToken cancellationToken)
    {
        return eventBusService.PublishRpc<GetMultipleScanConfigurationsEvent, GetMultipleScanConfigurationResponse>(new()
        {
            TenantId = tenantProvider.TenantId,
            MultipleScanConfigurationsFilter = new MultipleScanConfigurationsFilter()
        }, cancellationToken);
    }

    /// <summary>
    /// Returns the RPC task without awaiting it or checking cancellation first, so any failure
    /// surfaces where the caller awaits.
    /// </summary>
    public Task<GetSingleScanConfigurationResponse> PublishGetSingleScanConfigurationByIdAsync(string id, CancellationToken cancellationToken)
    {
        return eventBusService.PublishRpc<GetSingleScanConfigurationEvent, GetSingleScanConfigurationResponse>(new()
        {
            TenantId = tenantProvider.TenantId,
            SingleScanConfigurationFilter = new()
            {
                ScanConfigurationId = id
            }
        }, cancellationToken);
    }

    /// <summary>
    /// Passes the payload and user through untouched; the id selects which configuration the update
    /// applies to.
    /// </summary>
    public Task<UpdateScanConfigurationResponse> PublishUpdateScanConfigurationAsync(string id, UpdateScanConfigurationEventDto payload, UserInfo userInfo, CancellationToken cancellationToken)
    {
        return eventBusService.PublishRpc<UpdateScanConfigurationEvent, UpdateScanConfigurationResponse>(new()
        {
            TenantId = tenantProvider.TenantId,
            ScanConfigurationId = id,
            ScanConfiguration = payload,
            UserInfo = userInfo
        }, cancellationToken);
    }

    /// <summary>
    /// Unlike AddDefaultScanConfiguration, every field of the new configuration comes from the
    /// caller's payload.
    /// </summary>
    public Task<AddScanConfigurationResponse> PublishAddScanConfigurationAsync(AddScanConfigurationEventDto payload, UserInfo userInfo, CancellationToken cancellationToken)
    {
        return eventBusService.PublishRpc<AddScanConfigurationEvent, AddScanConfigurationResponse>(new()
        {
            TenantId = tenantProvider.TenantId,
            ScanConfiguration = payload,
            UserInfo = userInfo
        }, cancellationToken);
    }


    /// <summary>
    /// Only stores the injected dependencies; no argument is checked for null.
    /// </summary>
    public ScanConfigurationHelper(IEventBusService eventBusService, IScanPoolHelper scanPoolHelper,
        IScanInstanceRulesRetriever scanInstanceRulesRetriever, IAuditLogger auditLogger,
        IEventBusTenantProvider tenantProvider, ILogger<ScanConfigurationsController> logger)
    {
        this.eventBusService = eventBusService;
        this.scanPoolHelper = scanPoolHelper;
        this.scanInstanceRulesRetriever = scanInstanceRulesRetriever;
        this.auditLogger = auditLogger;
        this.tenantProvider = tenantProvider;
        this.logger = logger;
    }
}
