/*
 * Contract for managing scan configurations for a scan pool: adding the default, deleting single,
 * leftover or invalid ones, and fetching by ID or in bulk. The Publish methods return typed RPC
 * responses from the event bus namespace for get, add and update requests. Deletions and additions
 * take the caller's UserInfo, and DeleteInvalidScanConfigurations also takes an AuditUser.
 */
using Jalridex.Mddso.Api.Dtos.ScanConfiguration;
using Jalridex.Mddso.Api.EventBus.Events.ScanConfiguration;
using Jalridex.Mddso.Api.EventBus.Events.ScanConfiguration.RpcResponses;
using Mddso.Common.Logging.Models;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.Helpers.ScanHelpers;

public interface IScanConfigurationHelper
{
    Task<RpcResponse> AddDefaultScanConfiguration(string id, UserInfo userInfo, CancellationToken cancellationToken);
    Task<RpcResponse> DeleteSingleScanConfiguration(string id, UserInfo userInfo, CancellationToken cancellationToken);
    Task<RpcResponse> DeleteLeftoverScanConfigurations(string scanPoolId, UserInfo userInfo, CancellationToken cancellationToken);
    Task<GetMultipleScanConfigurationResponse> GetScanConfigurationResponse(string id, CancellationToken cancellationToken);
    Task<ScanConfigurationDto> GetDefaultScanConfiguration(CancellationToken cancellationToken);
    Task<List<ScanConfigurationDto>> GetDefaultCloudConfigurations(CancellationToken cancellationToken);
    Task DeleteInvalidScanConfigurations(string scanPoolId, UserInfo userInfo, AuditUser auditUser, CancellationToken cancellationToken);
    /// <summary>
    /// Takes the pool ID with an API key and URL and answers with a DefaultScanConfigurationCheck
    /// instead of a bool, so the caller can tell between adding now, adding at update, not adding,
    /// and an invalid scan instance.
    /// </summary>
    Task<DefaultScanConfigurationCheck> ShouldAddDefaultScanConfiguration(string scanPoolId, string apiKey, string url, CancellationToken cancellationToken);
    bool RulesAreEqual(IEnumerable<string> left, IEnumerable<string> right);
    /// <summary>
    /// Compares an existing configuration with an add request.
    /// </summary>
    bool HasSameCompositeKey(ScanConfigurationDto existing, AddScanConfigurationDto request);
    Task<GetMultipleScanConfigurationResponse> PublishGetAllScanConfigurationsAsync(CancellationToken cancellationToken);
    Task<GetSingleScanConfigurationResponse> PublishGetSingleScanConfigurationByIdAsync(string id, CancellationToken cancellationToken);
    Task<UpdateScanConfigurationResponse> PublishUpdateScanConfigurationAsync(
        string id,
        UpdateScanConfigurationEventDto scanConfigurationDto,
        UserInfo userInfo,
        CancellationToken cancellationToken);
    Task<AddScanConfigurationResponse> PublishAddScanConfigurationAsync(
        AddScanConfigurationEventDto payload,
        UserInfo userInfo,
        CancellationToken cancellationToken);

    /// <summary>
    /// Declared inside the interface, so outside code refers to it as
    /// IScanConfigurationHelper.DefaultScanConfigurationCheck. FailureReason defaults to null when
    /// only a result is given.
    /// </summary>
    sealed record DefaultScanConfigurationCheck(ResultType Result, string FailureReason = null);

    /// <summary>
    /// Nested in the interface as well; its members are 0 to 3 in declaration order, so Add is the
    /// default value.
    /// </summary>
    enum ResultType
    {
        Add,
        AddAtUpdate,
        ShouldNotAdd,
        InvalidScanInstance
    }
}
