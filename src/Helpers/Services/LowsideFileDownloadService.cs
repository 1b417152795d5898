/*
 * Opens an internal file-transfer download stream for a repository bundle at a given reference.
 * StartDownloadAsync resolves, in order, the storage record, the bundle service address and the
 * storage's account. It then asks the transfer client for the download with a request built from
 * all three. A missing value at any step ends the call with null rather than an exception, so
 * callers must treat null as failure.
 */
using Microsoft.Extensions.Logging;
using Mddso.Common.Events;
using Mddso.Common.Grpc.Client;
using Mddso.Common.Models;
using Mddso.Common.Services.Classes;
using Mddso.Common.Services.Interfaces;
using mddso.common.grpc;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.Helpers.Services;

public class LowsideFileDownloadService : ILowsideFileDownloadService
{
    private readonly IStorageClient _storageClient;
    private readonly IInternalFileTransferClient _fileTransferClient;
    private readonly IReadCachedProvider<AccountDto> _accountDtoCachedProvider;
    private readonly ICommonEventBusService _eventBusService;
    private readonly IEventBusTenantProvider _tenantProvider;
    private readonly ILogger<LowsideFileDownloadService> _logger;

    public LowsideFileDownloadService(
        IStorageClient storageClient,
        IInternalFileTransferClient fileTransferClient,
        IReadCachedProvider<AccountDto> accountDtoCachedProvider,
        ICommonEventBusService eventBusService,
        IEventBusTenantProvider tenantProvider,
        ILogger<LowsideFileDownloadService> logger)
    {
        _storageClient = storageClient;
        _fileTransferClient = fileTransferClient;
        _accountDtoCachedProvider = accountDtoCachedProvider;
        _eventBusService = eventBusService;
        _tenantProvider = tenantProvider;
        _logger = logger;
    }

    /// <summary>
    /// The storage record must come first: it supplies both the protocol type used to look up the
    /// service address and the account id used to load credentials.
    /// </summary>
    public async Task<InternalFileDownloadStream?> StartDownloadAsync(
        string storageId,
        string repositoryId,
        string reference,
        string organization,
        string transmissionId,
        CancellationToken cancellationToken = default)
    {
        var service = await _storageClient.GetStorageInfo(storageId, cancellationToken);
        // A storage equal to its type's default value is treated as not found.
        if (service is default(NewStorage))
        {
            _logger.LogError("Failed to retrieve storage information for {StorageId}", storageId);
            return null;
        }

        var serviceAddress = await GetBundleServiceAddress(service, cancellationToken);
        if (serviceAddress is null)
            return null;

        var account = await GetAccount(service.AccountId, cancellationToken);
        if (account is null)
            return null;

        return await StartDownload(new FileDownloadParameters(
            serviceAddress, service, account, repositoryId, reference, transmissionId, organization), cancellationToken);
    }
    
    private async Task<string?> GetBundleServiceAddress(
        NewStorage service,
        CancellationToken cancellationToken)
    {
        // The service address is requested per tenant and protocol type, not per storage id.
        var getServiceAddressRpcResponse = await _eventBusService.PublishGetServiceAddressRpc(new GetServiceAddressRpcEvent
        {
            TenantId = _tenantProvider.TenantId,
            ProtocolType = service.StorageType.ProtocolType
        }, cancellationToken);

        // Only a null reply is logged. A reply whose ServiceAddress is null still returns null,
        // and StartDownloadAsync then stops without any further log.
        if (getServiceAddressRpcResponse is null)
            _logger.LogError("Failed to retrieve service address for storage type {StorageType}", service.StorageType.ProtocolType);

        return getServiceAddressRpcResponse?.ServiceAddress;
    }

    private async Task<AccountDto?> GetAccount(string accountId, CancellationToken cancellationToken)
    {
        // The account is bound only when the cached provider returns a non-null value; otherwise
        // the id is logged and null returned.
        if (await _accountDtoCachedProvider.GetById(accountId, cancellationToken) is not { } account)
        {
            _logger.LogError("Failed to retrieve account information for AccountId {AccountId}", accountId);
        
            return null;
        }

        return account;
    }

    /// <summary>
    /// Sends one bundle download request built from the transmission, repository, reference and
    /// organization, plus the storage's id, its protocol type as an integer and the account's
    /// credentials. A null organization is sent as an empty string.
    /// </summary>
    private async Task<InternalFileDownloadStream?> StartDownload(FileDownloadParameters parameters, CancellationToken cancellationToken)
    {
        var result = await _fileTransferClient.StartDownload(
            parameters.ServiceAddress,
            new FileDownloadRequest
            {
                RepositoryBundleDownloadRequest = new RepositoryBundleDownloadRequest
                {
                    TransmissionId = parameters.TransmissionId,
                    RepositoryId = parameters.RepositoryId,
                    Reference = parameters.Reference,
                    Organization = parameters.Organization ?? string.Empty,
                    ProtocolType = (int)parameters.Service.StorageType.ProtocolType,
                    ServiceId = parameters.Service.Id,
                    Credentials = parameters.Account.Credentials
                }
            },
            cancellationToken);

        // A success flag without a stream also counts as failure, so a non-null return always
        // carries a stream.
        if (!result.IsSuccess || result.DownloadStream is null)
        {
            _logger.LogError(
                "Failed to start file download for RepositoryId {RepositoryId} and Reference {Reference}. Error: {ErrorMessage}",
                parameters.RepositoryId, parameters.Reference, result.ErrorMessage);
            return null;
        }

        return result.DownloadStream;
    }

    /// <summary>
    /// Bundles the values resolved in StartDownloadAsync for StartDownload; the positional order
    /// here must match the constructor call, where transmissionId precedes organization.
    /// </summary>
    private sealed record FileDownloadParameters(
        string ServiceAddress,
        NewStorage Service,
        AccountDto Account,
        string RepositoryId,
        string Reference,
        string TransmissionId,
        string? Organization);
}
