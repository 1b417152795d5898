/*
 * Verifies that scan sources point at repositories and branches or tags that actually exist.
 * ValidateScanSources first fetches every account of the current tenant over the event bus and
 * indexes the accounts by id. It then checks all sources concurrently with ValidateScanSource,
 * which resolves each source's storage service, finds the credentials of that service's account,
 * and asks the service helper for each repository's available references. The overall result is
 * true only when every source passes. A missing account list yields false, while a missing service
 * or missing credentials throws instead.
 */
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Mddso.Common.Events.Accounts.AccountDbQuery;
using Mddso.Common.Services.Classes;
using Jalridex.Mddso.Api.EventBus;
using Jalridex.Mddso.Api.Exceptions;
using Jalridex.Mddso.Api.Helpers.Services;
using Jalridex.Mddso.Api.Models;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.Validators;

public sealed class ScanSourceValidator : IScanSourceValidator
{
    private readonly ILogger<ScanSourceValidator> _logger;
    private readonly IServiceHelper _serviceHelper;
    private readonly IStorageClient _storageClient;
    private readonly IEventBusService _eventBusService;
    private readonly IEventBusTenantProvider _tenantProvider;

    public ScanSourceValidator(ILogger<ScanSourceValidator> logger, IServiceHelper serviceHelper, IStorageClient storageClient, IEventBusService eventBusService, IEventBusTenantProvider tenantProvider)
    {
        _logger = logger;
        _serviceHelper = serviceHelper;
        _storageClient = storageClient;
        _eventBusService = eventBusService;
        _tenantProvider = tenantProvider;
    }

    public async Task<bool> ValidateScanSources(IEnumerable<global::Mddso.Common.Models.ScanSource> scanSources, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var accountsRpcResponse = await _eventBusService.PublishRpc<AccountDbQueryEvent, AccountDbQueryRpcResponse>(new AccountDbQueryEvent
        {
            TenantId = _tenantProvider.TenantId,
            DbQueryType = global::Mddso.Common.Events.DbQueryType.GetAll
        }, cancellationToken);

        // Without any accounts no service credentials can be resolved, so the check fails early
        // instead of throwing for each source.
        if (accountsRpcResponse.ListContent == null || !accountsRpcResponse.ListContent.Any())
        {
            _logger.LogError("Could not obtain credentials details for services during workflow processing");
            return false;
        }

        // Each list element is the JSON for one account. Entries that deserialize to null or lack
        // an id are dropped, and a duplicate id makes ToDictionary throw.
        var accountsLookup = accountsRpcResponse.ListContent
            .Select(element => JsonSerializer.Deserialize<jalridex.mdss.core.infrastructure.AccountDto>(element))
            .Where(account => account?.Id != null)
            .ToDictionary(account => account!.Id!);

        var validationTasks = scanSources.Select(e => ValidateScanSource(e, accountsLookup, cancellationToken));
        var results = await Task.WhenAll(validationTasks);

        // An empty scanSources sequence yields an empty results array, which TrueForAll treats as
        // all valid. Any exception from a source propagates out of WhenAll.
        return Array.TrueForAll(results, e => e);
    }

    private async Task<bool> ValidateScanSource(global::Mddso.Common.Models.ScanSource scanSource, Dictionary<string, jalridex.mdss.core.infrastructure.AccountDto> accountsLookup, CancellationToken cancellationToken)
    {
        var service = await _storageClient.GetStorageInfo(scanSource.ServiceId, cancellationToken) ?? throw new ServiceContentLoaderException("Failed to deserialize getStorageByIdResponse Content");
        // The account is looked up by the service's AccountId. A miss leaves account null and ends
        // in the exception below.
        accountsLookup.TryGetValue(service.AccountId, out var account);

        var credentials = account?.Credentials;

        if (credentials == null)
        {
            throw new InvalidOperationException($"Cannot fetch credentials for connection with Id: {service.Id}");
        }

        foreach (var repo in scanSource.Repositories)
        {
            var repoReference = new RepositoryServiceContent()
            {
                Id = repo.RepositoryId,
                Name = repo.RepositoryName
            };

            // Repositories with no selected references are not checked against the service at all.
            if (repo.ReferencesToScan != null && repo.ReferencesToScan.Any())
            {
                var getRepositoryReferenceDto = await _serviceHelper.GetRepositoryReference(service, repoReference.Id, credentials, null, null, cancellationToken);

                var references = getRepositoryReferenceDto?.References ?? [];

                if (!repo.ReferencesToScan.All(references.Contains))
                {
                    // A single default-looking reference is accepted even when the service does
                    // not list it. For example, selected ["main"] with available ["dev"] passes,
                    // but ["main", "dev"] with the same available list fails because the count is
                    // two.
                    if (repo.ReferencesToScan.Count() == 1 && (repo.ReferencesToScan.Contains("master") || repo.ReferencesToScan.Contains("main") || repo.ReferencesToScan.Contains("latest") ||
                        repo.ReferencesToScan.Contains("Latest")))
                    {
                        _logger.LogWarning("Default branch/tag was selected: {reference} for repository with id: {id}, accepting configuration.", repo.ReferencesToScan.First(), repo.RepositoryId);
                        continue;
                    }

                    _logger.LogError("Not all selected branches/tags found for repository with Id: {id} !{newLine} Selected for scan: {selected} and available for repository: {available}", repo.RepositoryId, Environment.NewLine, string.Join(", ", repo.ReferencesToScan), string.Join(", ", references));
                    return false;
                }
            }
        }

        // Once all selected references are found, the outcome depends on whether the source has any repositories. A source with none
        // fails.
        if (scanSource.Repositories.Any())
        {
            return true;
        }

        _logger.LogError("Not all configured sources are valid !");
        return false;
    }
}
