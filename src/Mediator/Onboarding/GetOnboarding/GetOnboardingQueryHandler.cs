/*
 * Reports how far onboarding has progressed by combining five system checks with the stored
 * onboarding record. Handle runs the checks one after another: a user lookup and a service list
 * over event bus RPC, a license query sent through the mediator, a scan pool query through the
 * scan pool helper, and the deployment type from the settings repository. It then reads the first
 * onboarding record, and if there is none it adds one with both flags false, so this query can
 * write. The two success responses differ only in key and message, depending on whether the record
 * already existed or was just added.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Mddso.Common.Events;
using Mddso.Common.RpcResponses;
using Jalridex.Mddso.Api.EventBus;
using Jalridex.Mddso.Api.EventBus.Events.User;
using Jalridex.Mddso.Api.EventBus.Events.User.RpcResponses;
using Jalridex.Mddso.Api.Exceptions;
using Jalridex.Mddso.Api.Helpers.ScanHelpers;
using jalridex.mdcs.license.client;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.Mediator.Onboarding.GetOnboarding;

/// <summary>
/// Handles the <see cref="GetOnboardingQueryRequest"/> request.
/// </summary>
public class GetOnboardingQueryHandler(
    IScanPoolHelper scanPoolHelper,
    IOnboardingRepository onboardingRepository,
    ISettingsRepository settingsRepository,
    IMediator mediator,
    IEventBusService eventBusService,
    IEventBusTenantProvider tenantProvider,
    ILogger<GetOnboardingQueryHandler> logger) : IRequestHandler<GetOnboardingQueryRequest, GetOnboardingQueryResponse>
{
    private readonly IOnboardingRepository _onboardingRepository = onboardingRepository;
    private readonly ISettingsRepository _settingsRepository = settingsRepository;
    private readonly IMediator _mediator = mediator;
    private readonly IScanPoolHelper _scanPoolHelper = scanPoolHelper;
    private readonly IEventBusService _eventBusService = eventBusService;
    private readonly IEventBusTenantProvider _tenantProvider = tenantProvider;
    private readonly ILogger<GetOnboardingQueryHandler> _logger = logger;

    /// <summary>
    /// Handles the request to get onboarding configuration from the database.
    /// </summary>
    /// <param name="request">The <see cref="GetOnboardingQueryRequest"/> request.</param>
    /// <param name="cancellationToken">A <see cref="CancellationToken"/> to cancel the request.</param>
    /// <returns>A <see cref="GetOnboardingQueryResponse"/> with success or failure information.</returns>
    public async Task<GetOnboardingQueryResponse> Handle(GetOnboardingQueryRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Each check is awaited before the next, and all of them run before the record is read, so
        // their cost is paid even when the later Add fails and the error response drops their
        // results.
        bool hasUserConfigured = await HasUserConfigured(cancellationToken);
        bool hasLicenseConfigured = await HasLicenseConfigured(cancellationToken);
        bool hasScanInstanceConfigured = await HasScanInstanceConfigured(cancellationToken);
        bool hasConnectionConfigured = await HasConnectionConfigured(cancellationToken);
        bool isCloudTypeDeployment = await IsCloudTypeDeployment(cancellationToken);
        
        var onboardingConfig = await _onboardingRepository.GetFirst(cancellationToken);
        if (onboardingConfig is not null)
        {
            return new GetOnboardingQueryResponse
            {
                HasUserConfigured = hasUserConfigured,
                HasLicenseConfigured = hasLicenseConfigured,
                HasScanInstanceConfigured = hasScanInstanceConfigured,
                HasConnectionConfigured = hasConnectionConfigured,
                IsCloudType = isCloudTypeDeployment,
                IsEulaAgreed = onboardingConfig.IsEulaAgreed,
                IsOnboardingDone = onboardingConfig.IsOnboardingDone,
                Result = HandlerResponse.ResultType.Success,
                ResponseKey = "REST_API_MSG_SUCCESS_GET_ONBOARDING_CONFIG",
                ResponseMessage = "Onboarding configuration retrieved successfully."
            };
        }

        _logger.LogDebug("No onboarding configuration found, creating a new one");
        // A missing record is created with EULA agreement and completion both false, using a
        // random Guid.NewGuid identifier stored as a string.
        onboardingConfig = new jalridex.mdss.database.common.Onboarding
        {
            Id = Guid.NewGuid().ToString(),
            IsEulaAgreed = false,
            IsOnboardingDone = false
        };
        bool result = await _onboardingRepository.Add(onboardingConfig, cancellationToken);
        if (result)
        {
            return new GetOnboardingQueryResponse
            {
                HasUserConfigured = hasUserConfigured,
                HasLicenseConfigured = hasLicenseConfigured,
                HasScanInstanceConfigured = hasScanInstanceConfigured,
                HasConnectionConfigured = hasConnectionConfigured,
                IsCloudType = isCloudTypeDeployment, 
                IsEulaAgreed = onboardingConfig.IsEulaAgreed,
                IsOnboardingDone = onboardingConfig.IsOnboardingDone,
                Result = HandlerResponse.ResultType.Success,
                ResponseKey = "REST_API_MSG_SUCCESS_ONBOARDING_ADDED",
                ResponseMessage = "Onboarding configuration saved successfully."
            };
        }

        _logger.LogError("Failed to add new onboarding configuration to the repository");
        // The error response sets none of the check flags, so they stay at their default false
        // even when a check succeeded.
        return new GetOnboardingQueryResponse
        {
            Result = HandlerResponse.ResultType.Error,
            ResponseKey = "REST_API_MSG_FAILED_ONBOARDING_ADDED",
            ResponseMessage = "Unable to save onboarding configuration."
        };
    }

    private async Task<bool> HasUserConfigured(CancellationToken cancellationToken)
    {
        _logger.LogDebug("Checking if any user is configured in the system during onboarding process");
        // The user service is asked over event bus RPC for the current tenant; this query kind
        // only asks whether any user exists, so the input is empty.
        var response = await _eventBusService.PublishRpc<GetUserQueryRpcEvent, GetUserQueryRpcResponse>(
            new GetUserQueryRpcEvent
            {
                TenantId = _tenantProvider.TenantId,
                Input = string.Empty,
                QueryToCall = Models.Users.UserQueryToCall.IsAnyUserInDb
            }, cancellationToken);
        // Both conditions must hold: a failed RPC, or an IsAnyUserInDb that is anything other than
        // true, gives false.
        return response.Result == RpcResponse.ResultType.Success && response.IsAnyUserInDb == true;
    }
    private async Task<bool> HasLicenseConfigured(CancellationToken cancellationToken)
    {
        _logger.LogDebug("Checking if license is configured in the system during onboarding process");
        var response = await _mediator.Send(new GetLicenseQueryRequest(), cancellationToken);
        // The result type compared here is the HandlerResponse from the jalridex.mdcs.common
        // namespace, not the one this file's responses derive from. A successful query with null
        // or empty LicenseContent still counts as no license.
        return response.Result == jalridex.mdcs.common.HandlerResponse.ResultType.Success && !string.IsNullOrEmpty(response.LicenseContent);
    }

    private async Task<bool> HasScanInstanceConfigured(CancellationToken cancellationToken)
    {
        _logger.LogDebug("Checking if any scan instance is configured in the system during onboarding process");
        
        var allScanPools = await _scanPoolHelper.GetMultipleScanPoolRpcResponse(false, cancellationToken);
        // A null or empty pool list means no scan instance can exist.
        if (allScanPools == null || !allScanPools.Any())
        {
            return false;
        }

        // The loop stops at the first pool that has at least one instance. For example, pools with
        // 0 and 2 instances return true at the second pool, while pools whose ScanInstances are
        // all null or empty give false.
        foreach (var scanPool in allScanPools)
        {
            if (scanPool.ScanInstances != null && scanPool.ScanInstances.Any())
            {
                return true;
            }
        }

        return false;
    }

    private async Task<bool> HasConnectionConfigured(CancellationToken cancellationToken)
    {
        _logger.LogDebug("Checking if any connection is configured in the system during onboarding process");
        var publishMessage = new StorageDbQueryMessage
        {
            TenantId = _tenantProvider.TenantId,
            DbQueryType = DbQueryType.GetServiceList
        };
        // A null RPC reply is turned into a ServiceContentLoaderException; nothing in Handle
        // catches it, so it leaves the query instead of becoming an error response.
        var rpcResults = await _eventBusService.PublishRpc<StorageDbQueryMessage, StorageDbQueryRpcResponse>(publishMessage, cancellationToken)
            ?? throw new ServiceContentLoaderException("Could not obtain list of services");
        // Any non-empty service list counts as a configured connection; its entries are not
        // inspected.
        return rpcResults.ListContent != null && rpcResults.ListContent.Any();
    }

    private async Task<bool> IsCloudTypeDeployment(CancellationToken cancellationToken)
    {
        _logger.LogDebug("Checking if the deployment type is cloud during onboarding process");
        var deploymentTypeSetting = await _settingsRepository.GetDeploymentType(cancellationToken);
        // When no deployment type setting exists, the null-conditional passes null to
        // EqualsString, so the result for a missing setting is whatever EqualsString gives for
        // null.
        return DeploymentType.Cloud.EqualsString(deploymentTypeSetting?.Value);
    }
}
