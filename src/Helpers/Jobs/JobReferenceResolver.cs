/*
 * Works out which repository references a job should run against, based on the selection mode.
 * Binary storage yields no references at all. Specific mode only cleans up the caller's list.
 * Default and All modes ask a remote service over an event-bus RPC, sending the storage account's
 * credentials, and then choose fallbacks from the result. TryEnumerateReferencesAsync turns every
 * lookup problem into a null response, so both async modes pick their own fallback instead of
 * throwing.
 */
using Mddso.Common;
using Mddso.Common.Events;
using Mddso.Common.EventBus;
using Mddso.Common.Extensions;
using Mddso.Common.RpcResponses;
using Mddso.Common.Services.Interfaces;
using Microsoft.Extensions.Logging;
using Jalridex.Mddso.Api.Dtos.Jobs;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using System.Text.Json.Nodes;

namespace Jalridex.Mddso.Api.Helpers.Jobs;

/// <summary>
/// Default <see cref="IJobReferenceResolver"/> implementation. Delegates discovery
/// via the <c>EnumerateRepositoryReferencesEvent</c> RPC and applies
/// the literal-<c>main</c> fallback for source code when discovery is empty.
/// </summary>
public sealed class JobReferenceResolver : IJobReferenceResolver
{
    /// <summary>
    /// Read on every enumeration call to fetch the credentials JSON of the storage's account.
    /// </summary>
    private readonly IReadCachedProvider<AccountDto> _accountCachedProvider;
    private readonly ICacheableEventBusService _eventBusService;
    private readonly IEventBusTenantProvider _tenantProvider;
    private readonly ILogger<JobReferenceResolver> _logger;

    /// <summary>
    /// Source-code fallback when discovery is empty.
    /// </summary>
    private const string DefaultSourceCodeBranch = "main";

    /// <summary>
    /// Initializes a new instance of the <see cref="JobReferenceResolver"/> class.
    /// </summary>
    public JobReferenceResolver(
        IReadCachedProvider<AccountDto> accountCachedProvider,
        ICacheableEventBusService eventBusService,
        IEventBusTenantProvider tenantProvider,
        ILogger<JobReferenceResolver> logger)
    {
        _accountCachedProvider = accountCachedProvider;
        _eventBusService = eventBusService;
        _tenantProvider = tenantProvider;
        _logger = logger;
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<string>> ResolveAsync(
        ReferenceSelectionMode mode,
        IReadOnlyList<string>? explicitReferences,
        NewStorage storage,
        string repositoryId,
        CancellationToken cancellationToken)
    {
        var protocolType = storage.StorageType.ProtocolType;

        // The binary check comes before the mode is examined, so even Specific mode with explicit
        // references returns an empty list for binary storage.
        if (protocolType.IsBinary()) return [];

        switch (mode)
        {
            case ReferenceSelectionMode.Specific:
                return ResolveSpecific(explicitReferences);
            case ReferenceSelectionMode.Default:
                return await ResolveDefaultAsync(storage, repositoryId, protocolType, cancellationToken);
            case ReferenceSelectionMode.All:
                return await ResolveAllAsync(storage, repositoryId, protocolType, cancellationToken);
            default:
                // Reached only by a value outside the three named members, such as an integer cast
                // to the enum.
                throw new ArgumentOutOfRangeException(nameof(mode), mode, "Unknown ReferenceSelectionMode");
        }
    }

    private static IReadOnlyList<string> ResolveSpecific(IReadOnlyList<string>? explicitReferences)
    {
        // Null and empty input both give an empty result, with no remote call.
        if (explicitReferences is null || explicitReferences.Count == 0)
        {
            return Array.Empty<string>();
        }

        // Preserve caller order.
        var trimmed = new List<string>(explicitReferences.Count);
        // Blank entries are dropped and the rest are trimmed before Distinct, so " dev" and "dev"
        // collapse into one. Order of first occurrence is kept: [" dev", "main", "dev", " "]
        // becomes ["dev", "main"]. Distinct uses the default comparer, so "Main" and "main" both
        // stay.
        trimmed.AddRange(explicitReferences
            .Where(static r => !string.IsNullOrWhiteSpace(r))
            .Select(static r => r.Trim())
            .Distinct());
        return trimmed;
    }

    private async Task<IReadOnlyList<string>> ResolveDefaultAsync(
        NewStorage storage,
        string repositoryId,
        global::Mddso.Common.Models.ProtocolType protocolType,
        CancellationToken cancellationToken)
    {
        // Container protocols fall back to "latest"; every other non-binary protocol falls back to
        // the constant.
        var fallbackReference = protocolType.IsContainer() ? "latest" : DefaultSourceCodeBranch;

        var response = await TryEnumerateReferencesAsync(storage, repositoryId, protocolType, cancellationToken);
        // Null covers a missing account, unparsable credentials and any thrown error. Unlike All
        // mode, a failure here still yields a one-element list.
        if (response is null || response.Result != RpcResponse.ResultType.Success)
        {
            _logger.LogWarning(
                "JobReferenceResolver(Default): EnumerateRepositoryReferences failed for storage {StorageId}/repository {RepositoryId}; " +
                "falling back to '{Reference}'.",
                storage.Id, repositoryId, fallbackReference);
            return new[] { fallbackReference };
        }

        // The discovered default is returned as given, without trimming.
        if (!string.IsNullOrWhiteSpace(response.DefaultReference))
        {
            return new[] { response.DefaultReference! };
        }

        _logger.LogDebug(
            "JobReferenceResolver(Default): no discovered reference for repository {RepositoryId}; falling back to '{Reference}'.",
            repositoryId, fallbackReference);
        return new[] { fallbackReference };
    }

    private async Task<IReadOnlyList<string>> ResolveAllAsync(
        NewStorage storage,
        string repositoryId,
        global::Mddso.Common.Models.ProtocolType protocolType,
        CancellationToken cancellationToken)
    {
        // All mode has no literal fallback, so a failed lookup leaves the job with an empty list.
        var response = await TryEnumerateReferencesAsync(storage, repositoryId, protocolType, cancellationToken);
        if (response is null || response.Result != RpcResponse.ResultType.Success)
        {
            _logger.LogWarning(
                "JobReferenceResolver(All): EnumerateRepositoryReferences failed for storage {StorageId}/repository {RepositoryId}.",
                storage.Id, repositoryId);
            return Array.Empty<string>();
        }

        // A null References list is treated as empty. Entries are deduplicated but, unlike
        // Specific mode, not trimmed, so " dev" and "dev" both survive.
        var discovered = response.References?.Where(static r => !string.IsNullOrWhiteSpace(r)).Distinct().ToList()
                         ?? new List<string>();

        // The response's default is used only when the enumerated list is empty; if both are
        // blank, the result is empty.
        if (discovered.Count == 0 && !string.IsNullOrWhiteSpace(response.DefaultReference))
        {
            discovered.Add(response.DefaultReference!);
        }

        return discovered;
    }

    private async Task<EnumerateRepositoryReferenceResponse?> TryEnumerateReferencesAsync(
        NewStorage storage,
        string repositoryId,
        global::Mddso.Common.Models.ProtocolType protocolType,
        CancellationToken cancellationToken)
    {
        try
        {
            // The account is looked up by the storage's AccountId; a null result means it was not
            // found.
            var credentialsJson = await _accountCachedProvider.GetById(storage.AccountId, cancellationToken);
            if (credentialsJson is null)
            {
                _logger.LogError("JobReferenceResolver: account {AccountId} not found for storage {StorageId}.",
                    storage.AccountId, storage.Id);
                return null;
            }

            // JsonNode.Parse returns null for the JSON literal null and throws on malformed text;
            // a thrown error is handled by the catch below.
            var storageCredential = JsonNode.Parse(credentialsJson.Credentials);
            if (storageCredential is null)
            {
                _logger.LogError("JobReferenceResolver: failed to parse credentials for account {AccountId}.", storage.AccountId);
                return null;
            }

            // The tenant comes from the provider at call time. The awaited response is passed back
            // as-is, so a non-success result reaches the callers, which check it.
            return await ((ICommonEventBusService)_eventBusService).PublishRpc<
                EnumerateRepositoryReferencesEvent, EnumerateRepositoryReferenceResponse>(
                new EnumerateRepositoryReferencesEvent()
                {
                    TenantId = _tenantProvider.TenantId,
                    StorageId = storage.Id,
                    RepositoryId = repositoryId,
                    ProtocolType = protocolType,
                    VendorType = storage.StorageType.VendorType,
                    StorageCredentials = storageCredential
                },
                cancellationToken);
        }
        catch (Exception ex)
        {
            // Catches every exception, including cancellation, and maps it to null. A cancelled
            // Default lookup therefore still returns its fallback reference.
            _logger.LogError(ex,
                "JobReferenceResolver: error enumerating references for storage {StorageId}/repository {RepositoryId}.",
                storage.Id, repositoryId);
            return null;
        }
    }
}
