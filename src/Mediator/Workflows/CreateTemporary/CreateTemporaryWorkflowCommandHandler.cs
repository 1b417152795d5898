/*
 * Builds a default workflow for a temporary-workflow request around the first scan configuration
 * that has at least one scan instance. GetAvailableScanConfiguration tries four sources in a fixed
 * order and the first hit wins: the helper's default configuration, then the helper's default
 * cloud configurations, then an MD-Core pool and then an MD-Cloud pool from the full configuration
 * list. If all four come up empty, Handle logs and returns an Error response with no workflow. The
 * workflow is only returned in the response, and nothing here stores it.
 */
namespace Jalridex.Mddso.Api.Mediator.Workflows.CreateTemporary;

using Microsoft.Extensions.Logging;

using Helpers.ScanHelpers;
using MediatR;

using Dtos.ScanConfiguration;
using Dtos.ScanPool.Type;

using global::Mddso.Common.Data.Entities;

public sealed class CreateTemporaryWorkflowCommandHandler : IRequestHandler<CreateTemporaryWorkflowCommandRequest, CreateTemporaryWorkflowCommandResponse>
{
    private readonly IScanConfigurationHelper _scanConfigurationHelper;
    private readonly ILogger<CreateTemporaryWorkflowCommandHandler> _logger;

    /// <summary>
    /// The same text goes to the error log and back to the caller as the response message.
    /// </summary>
    private const string NoSuitableScanConfigMessage = "Could not find default rule. Please check MDCore configuration.";

    public CreateTemporaryWorkflowCommandHandler(IScanConfigurationHelper scanConfigurationHelper, ILogger<CreateTemporaryWorkflowCommandHandler> logger)
    {
        _scanConfigurationHelper = scanConfigurationHelper;
        _logger = logger;
    }

    public async Task<CreateTemporaryWorkflowCommandResponse> Handle(CreateTemporaryWorkflowCommandRequest request, CancellationToken cancellationToken)
    {
        // Null here means every one of the four fallbacks found no configuration with a scan
        // instance.
        var scanConfig = await GetAvailableScanConfiguration(cancellationToken);
        if (scanConfig == null)
        {
            _logger.LogError(NoSuitableScanConfigMessage);
            return new CreateTemporaryWorkflowCommandResponse()
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseMessage = NoSuitableScanConfigMessage,
            };
        }

        return new CreateTemporaryWorkflowCommandResponse()
        {
            Result = HandlerResponse.ResultType.Success,
            Workflow = Workflow.CreateDefaultWorkflow(scanConfig.Id),
        };
    }

    private async Task<ScanConfigurationDto?> GetAvailableScanConfiguration(CancellationToken cancellationToken)
    {
        var coreConfig = await GetDefaultCoreScanConfig(cancellationToken);
        if (coreConfig != null)
        {
            _logger.LogDebug("Using default MD-Core scan configuration: {ScanConfigName} ({ScanConfigId})", coreConfig.Name, coreConfig.Id);
            return coreConfig;
        }

        var cloudConfig = await GetDefaultCloudScanConfig(cancellationToken);
        if (cloudConfig != null)
        {
            _logger.LogDebug("Using default MD-Cloud scan configuration: {ScanConfigName} ({ScanConfigId})", cloudConfig.Name, cloudConfig.Id);
            return cloudConfig;
        }

        // The full list is fetched only after both default lookups fail. One call then serves both
        // non-default searches below.
        var allScanConfigs = await _scanConfigurationHelper.PublishGetAllScanConfigurationsAsync(cancellationToken);

        // The MD-Core pool is searched before the MD-Cloud pool, so a usable core configuration
        // wins even when it appears later in the list.
        var otherCoreConfig = GetNonDefaultCoreScanConfig(allScanConfigs.ScanConfigurations);
        if (otherCoreConfig != null)
        {
            _logger.LogDebug("Using non-default MD-Core scan configuration: {ScanConfigName} ({ScanConfigId})", otherCoreConfig.Name, otherCoreConfig.Id);
            return otherCoreConfig;
        }

        var otherCloudConfig = GetNonDefaultCloudScanConfig(allScanConfigs.ScanConfigurations);
        if (otherCloudConfig != null)
        {
            _logger.LogDebug("Using non-default MD-Cloud scan configuration: {ScanConfigName} ({ScanConfigId})", otherCloudConfig.Name, otherCloudConfig.Id);
            return otherCloudConfig;
        }

        _logger.LogWarning("No available scan configuration found");

        return null;
    }

    private async Task<ScanConfigurationDto?> GetDefaultCoreScanConfig(CancellationToken cancellationToken)
    {
        var config = await _scanConfigurationHelper.GetDefaultScanConfiguration(cancellationToken);

        // A default configuration whose pool has no scan instances counts as unavailable, and the
        // search moves on to the cloud defaults.
        if (config != null && config.ScanPool.ScanInstances.Any())
        {
            return config;
        }

        return null;
    }

    private async Task<ScanConfigurationDto?> GetDefaultCloudScanConfig(CancellationToken cancellationToken)
    {
        var scanConfigs = await _scanConfigurationHelper.GetDefaultCloudConfigurations(cancellationToken);

        // If the helper returns null, the null-conditional chain yields null and the check below
        // returns null.
        var availableConfigs = scanConfigs?
            .Where(c => c.ScanPool.ScanInstances.Any())
            .ToList();

        if (availableConfigs != null && availableConfigs.Count != 0)
        {
            // The name match is exact and case-sensitive. For example, with configs [A,
            // "multiscan, unarchive"] the second is chosen; with [A, B] the result is A.
            return availableConfigs.FirstOrDefault(c => c.Name == "multiscan, unarchive") ?? availableConfigs.First();
        }

        return null;
    }

    /// <summary>
    /// A null list yields null. Otherwise the first usable configuration in list order is chosen.
    /// </summary>
    private static ScanConfigurationDto? GetNonDefaultCoreScanConfig(List<ScanConfigurationDto>? scanConfigurations)
    {
        if (scanConfigurations == null)
        {
            return null;
        }

        return scanConfigurations.FirstOrDefault(config => config.ScanPool.ScanInstances.Any() &&
                                                           config.ScanPool.ScanPoolType == ScanPoolTypeDto.MdCore);
    }

    /// <summary>
    /// Same as the core search, but it matches pools of the MD-Cloud type.
    /// </summary>
    private static ScanConfigurationDto? GetNonDefaultCloudScanConfig(List<ScanConfigurationDto>? scanConfigurations)
    {
        if (scanConfigurations == null)
        {
            return null;
        }

        return scanConfigurations.FirstOrDefault(config => config.ScanPool.ScanInstances.Any() &&
                                                           config.ScanPool.ScanPoolType == ScanPoolTypeDto.MdCloud);
    }
}
