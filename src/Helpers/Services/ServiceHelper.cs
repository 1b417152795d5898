/*
 * Looks up storage connections and talks to their backend services. It builds service details with
 * optional content, lists a storage's resources through an event bus RPC, and fetches repository
 * references through the content loader. After a storage is deleted it invalidates cross-domain
 * configurations and deletes its scans, and after a rename it copies the new name into each scan's
 * extended properties. Both GetService and GetServiceResources load the account's credentials JSON
 * through the cached account provider, keyed by the storage's AccountId. ProcessCredentialsUpdate
 * merges an edited credentials JSON object into the stored one and returns compact JSON.
 */
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Unicode;
using BasicEmailAddress = Jalridex.Mddso.Api.Models.BasicEmailAddress;
using Jalridex.Mddso.Api.Dtos.Service;
using Jalridex.Mddso.Api.EventBus;
using Jalridex.Mddso.Api.Exceptions;
using Jalridex.Mddso.Api.Extensions;
using Jalridex.Mddso.Api.Helpers.Mappers;
using Jalridex.Mddso.Api.Models;
using Microsoft.Extensions.Primitives;
using Mddso.Common.Data.Entities;
using MediatR;
using Mddso.Common.Data.Repositories;
using Mddso.Common.Enums;
using Mddso.Common.Helpers;
using Mddso.Common.Logging;
using Mddso.Common.Models;
using Mddso.Common.Models.Pagination;
using Mddso.Common.RpcResponses;
using Mddso.Common.Services.Interfaces;
using Jalridex.Mddso.Api.Mediator.Lowside.DeleteLowsideConfig;
using Jalridex.Mddso.Api.Mediator.Scans.DeleteScans;
using Jalridex.Mddso.Api.Mediator.Scans.UpdateScan;
using Microsoft.Extensions.Logging;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using EnumerateStorageResourcesEvent = Mddso.Common.Events.EnumerateStorageResourcesEvent;
using EnumerateStorageResourcesResponse = Mddso.Common.RpcResponses.EnumerateStorageResourcesResponse;
using ScanCompositeProjectionSql = Mddso.Common.Data.Projections.ScanCompositeProjectionSql;
using AdditionalProperties = Mddso.Common.Data.Projections.AdditionalProperties;

namespace Jalridex.Mddso.Api.Helpers.Services;

/// <summary>
/// Provides communication with microservice backend services.
/// 
/// Purpose: Implements operations for communicating with microservice backends (mdds-file-repository, mdds-pypi-repository, etc.) through the event bus and mediator.
/// Use this when you need access to service content, resources, references, or cleanup after a service change.
/// </summary>
public class ServiceHelper(
    ILogger<ServiceHelper> logger,
    IMediator mediator,
    IAuditLogger auditLogger,
    IServiceContentHelper serviceContentLoader,
    IEventBusService eventBusService,
    IEventBusTenantProvider tenantProvider,
    IScanAdvancedRepository scanAdvancedRepository,
    ILowsideConfigService lowSideConfigService,
    IHighsideConfigService highSideConfigService,
    IReadCachedProvider<AccountDto> accountCachedProvider
    ) : IServiceHelper
{ 

    /// <summary>
    /// Retrieves a service/storage by ID from the repository service.
    /// </summary>
    /// <param name="service">The service/storage to retrieve.</param>
    /// <param name="withContent">Whether to include additional content.</param>
    /// <param name="userId">Optional user ID filter.</param>
    /// <param name="search">Optional search term.</param>
    /// <param name="pagination">Optional pagination options.</param>
    /// <param name="prioritizedRepositories">Optional list of prioritized repositories.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>The retrieved service/storage or null if not found.</returns>
    public async Task<GetServiceDto?> GetService(NewStorage service, bool? withContent, string? userId = null, string? search = null,Pagination? pagination = null,List<PrioritizedRepositories>? prioritizedRepositories = null, CancellationToken cancellationToken = default)
    {
        // Delegates with includeAllRepositories fixed to false, so the content loader receives
        // null instead of the "all repositories" string.
        return await GetService(service, withContent, false, userId, search, pagination, prioritizedRepositories, cancellationToken);
    }

    public async Task<GetServiceDto?> GetService(NewStorage service, bool? withContent, bool includeAllRepositories = false, string? userId = null, string? search = null, Pagination? pagination = null, List<PrioritizedRepositories>? prioritizedRepositories = null, CancellationToken cancellationToken = default)
    {
        // Content and source stay null unless content is requested, so without content the DTO's
        // Source falls back to an empty JSON node.
        var content = default(ServiceContent?);

        var source = default(JsonNode);
        // The pattern test treats a null withContent the same as false.
        if (withContent is true)
        {
            // The second argument is the literal string "all repositories" only when
            // includeAllRepositories is true, otherwise null.
            content = await serviceContentLoader.Get(service.ToStorageMessage(),includeAllRepositories ? "all repositories" : null,userId, search, pagination,prioritizedRepositories, cancellationToken);

            // The typed content is turned into a JsonNode so the DTO carries it as untyped JSON in
            // Source.
            source = JsonSerializer.SerializeToNode(content);
        }

        // Credentials are loaded even when no content was requested, and a missing account or
        // empty credentials makes the whole result null, discarding any content already loaded.
        var serviceCreds = await DeserializeCredentials(service, cancellationToken);

        // The empty property pattern is a null check that also binds the credentials; a null
        // WorkflowId becomes an empty string.
        return serviceCreds is { } credentials
            ? new GetServiceDto
            {
                Id = service.Id,
                Name = service.Name,
                Source = source ?? JsonNodeHelper.GetEmptyJsonNode(),
                CredentialsType = credentials.CredentialsType,
                VendorType = service.StorageType.VendorType,
                ProtocolType = service.StorageType.ProtocolType,
                ScanWorkflowId = service.WorkflowId ?? string.Empty,
                Domain = credentials.Domain
            }
            : null;
    }

    /// <summary>
    /// Retrieves resources from a service via event bus request-response communication.
    /// </summary>
    /// <param name="service">The service/storage to retrieve resources from.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>The resources or null if not found.</returns>
    /// <exception cref="ServiceContentLoaderException">Thrown when the service call fails or returns unexpected data.</exception>
    public async Task<GetServiceResourcesDto?> GetServiceResources(NewStorage service, CancellationToken cancellationToken = default)
    {
        // Stops with OperationCanceledException before any account lookup or event bus call is
        // made.
        cancellationToken.ThrowIfCancellationRequested();

        // Step 1: Retrieve the account by AccountId
        if (string.IsNullOrWhiteSpace(service.AccountId))
        {
            // A null, empty or whitespace AccountId is logged and rejected before the account
            // cache is consulted.
            const string validationMessage = "Cannot create a connection without a valid account ID. Please ensure your credentials include an account ID.";
            logger.LogError("{ErrorMessage}", validationMessage);
            throw new ServiceContentLoaderException(validationMessage);
        }

        // The account comes from the cached provider, the same source DeserializeCredentials uses.
        var account = await accountCachedProvider.GetById(service.AccountId, cancellationToken);
        // Only null or empty credentials are rejected here; a whitespace or malformed string
        // reaches JsonNode.Parse below, which throws JsonException, while the JSON literal null
        // makes Parse return null and raises the ServiceContentLoaderException in the initializer.
        if (account is null || string.IsNullOrEmpty(account.Credentials))
        {
            const string validationMessage = "Cannot create a service connection without valid credentials. Please provide authentication information.";
            logger.LogError("{ErrorMessage}", validationMessage);
            throw new ServiceContentLoaderException(validationMessage);
        }

        // Step 2: Send the EnumerateStorageResourcesEvent via event bus request-response
        var response = await eventBusService.PublishRpc<EnumerateStorageResourcesEvent, EnumerateStorageResourcesResponse>(
            new EnumerateStorageResourcesEvent
            {
                TenantId = tenantProvider.TenantId,
                StorageId = service.Id,
                ProtocolType = service.StorageType.ProtocolType,
                VendorType = service.StorageType.VendorType,
                StorageCredentials = JsonNode.Parse(account.Credentials) ?? throw new ServiceContentLoaderException($"Failed to parse storage credentials for storageId:{service.Id}")
            },
            cancellationToken);

        // Handle the response
        var rpcResponse = response ?? throw new ServiceContentLoaderException("Received null response from service.");
        // Error, InternalError and NotFound each become a ServiceContentLoaderException whose text
        // carries the response message or a fixed fallback.
        switch (rpcResponse.Result)
        {
            case RpcResponse.ResultType.Error:
                throw new ServiceContentLoaderException("Service returned an error: " + (rpcResponse.ResponseMessage ?? "Unknown error."));

            case RpcResponse.ResultType.InternalError:
                throw new ServiceContentLoaderException("Internal service error: " + (rpcResponse.ResponseMessage ?? "No details available."));

            case RpcResponse.ResultType.NotFound:
                throw new ServiceContentLoaderException("Requested resource not found: " + (rpcResponse.ResponseMessage ?? "No additional info."));

            // Success and any result value not listed above share this branch, so an unrecognized
            // result with resources is returned as if it succeeded.
            case RpcResponse.ResultType.Success:
            default:
                if (rpcResponse.Resources != null)
                {
                    return new GetServiceResourcesDto
                    {
                        Resources = rpcResponse.Resources
                    };
                }
                // Only a null list is rejected; an empty Resources list is returned as a valid,
                // empty result.
                throw new ServiceContentLoaderException("Service responded with a null Resources list.");
        }
    }

    /// <summary>
    /// Retrieves the reference for a repository from the repository service.
    /// </summary>
    /// <param name="service">The service/storage repository to retrieve references from.</param>
    /// <param name="credentials">Service UID info.</param>
    /// <param name="repositoryId">The ID of the repository to retrieve references from.</param>
    /// <param name="search">Search term to filters references that matches with the search term</param>
    /// <param name="pagination">Limit the size of the references included in the response</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>The retrieved references or null if not found.</returns>
    public async Task<GetRepositoryReferencesDto?> GetRepositoryReference(NewStorage service, string repositoryId, string credentials, string? search = null, Pagination? pagination = null, CancellationToken cancellationToken = default)
    {
        var protocol = service.StorageType.ProtocolType;
        var vendor = service.StorageType.VendorType;

        // The search term is sanitized before it is forwarded, and the sanitized value replaces
        // the parameter.
        search = SearchTermHelper.Sanitize(search);

        // The credentials string is passed through as given inside the request record, along with
        // the storage id, protocol, vendor and repository id.
        var respond = await serviceContentLoader.GetReferences(new GetReferencesRequest(service.Id, protocol, vendor, repositoryId, credentials), search, pagination, cancellationToken);

        // A non-success result is only logged as a warning; the method still builds and returns a
        // DTO from whatever fields the response holds.
        if (respond.Result != RpcResponse.ResultType.Success)
        {
            logger.LogWarning("Enumerate references for service {ServiceId}, repository {RepositoryId} returned a non-success result {Result}: {ResponseMessage}", service.Id, repositoryId, respond.Result, respond.ResponseMessage);
        }

        // A null reference list becomes an empty collection, while DefaultReference and
        // TotalReferences are copied unchanged, so callers always get a non-null DTO.
        return new GetRepositoryReferencesDto
        {
            ServiceId = service.Id,
            RepositoryId = repositoryId,
            DefaultReference = respond.DefaultReference,
            References = respond.References ?? [],
            TotalReferences = respond.TotalReferences
        };
    }

    /// <summary>
    /// Shared options for ProcessCredentialsUpdate; WriteIndented false keeps the stored
    /// credentials JSON on a single compact line.
    /// </summary>
    private static readonly JsonSerializerOptions UpdateServiceJsonOption = new()
    {
        WriteIndented = false
    };

    /// <summary>
    /// Only delegates to cross-domain config invalidation for the storage.
    /// </summary>
    public Task UpdateWorkflowsAfterServiceDeletion(string serviceId, CancellationToken cancellationToken = default)
        => InvalidateCrossDomainConfigsForStorage(serviceId, cancellationToken);

    /// <summary>
    /// The lowside and highside steps sit in separate try blocks, so a failure in the first never
    /// stops the second, and any exception, including OperationCanceledException from the token, is
    /// logged as a warning and not rethrown.
    /// </summary>
    private async Task InvalidateCrossDomainConfigsForStorage(string serviceId, CancellationToken cancellationToken)
    {
        try
        {
            var lowsideConfig = await lowSideConfigService.GetLowsideConfigByStorageId(serviceId, false, cancellationToken);
            // Only a configuration marked Valid is deleted; a null or already invalid one is left
            // alone.
            if (lowsideConfig is { Valid: true })
            {
                await mediator.Send(new DeleteLowsideConfigurationCommand
                {
                    ConfigurationId = lowsideConfig.Id
                }, cancellationToken);
            }
        }
        catch (Exception exception)
        {
            logger.LogWarning(exception, "Failed to invalidate lowside Cross-Domain configuration for deleted storage {StorageId}", serviceId);
        }

        try
        {
            // Unlike lowside, the highside configuration is not deleted but rewritten as invalid.
            var hsConfig = await highSideConfigService.GetHighsideConfigByStorageId(serviceId, false, cancellationToken);
            if (hsConfig is { Valid: true })
            {
                // The new object copies only the listed fields and sets Valid to false; any other
                // property keeps the value a new HighsideConfiguration instance starts with when
                // it is sent to the update.
                var updatedConfig = new HighsideConfiguration
                {
                    Id = hsConfig.Id,
                    TenantId = hsConfig.TenantId,
                    StorageId = hsConfig.StorageId,
                    StorageName = hsConfig.StorageName,
                    LowsideStorageName = hsConfig.LowsideStorageName,
                    LowsideProtocolType = hsConfig.LowsideProtocolType,
                    Valid = false
                };
                await highSideConfigService.UpdateHighsideConfig(updatedConfig, cancellationToken);
                logger.LogInformation("Invalidated highside Cross-Domain configuration for deleted storage {StorageId}", serviceId);
            }
        }
        catch (Exception exception)
        {
            logger.LogWarning(exception, "Failed to invalidate highside Cross-Domain configuration for deleted storage {StorageId}", serviceId);
        }
    }

    /// <summary>
    /// Delete list scans associated with specific serviceId
    /// </summary>
    /// <param name="serviceId">The service UUID</param>
    /// <param name="userInfo">For emailing and user logs</param>
    /// <param name="cancellationToken">Cancellation token for aborting service calls</param>
    public async Task CleanUpScansAfterServiceDeletion(string serviceId, UserInfo userInfo, CancellationToken cancellationToken = default)
    {
        // Cancellation is checked once before the repository query; later steps rely on the token
        // being passed down.
        cancellationToken.ThrowIfCancellationRequested();

        // Step 1: Get scan IDs for the specified storage ID
        var serviceIdFilter = scanAdvancedRepository.CreateCustomFilter(scanAdvancedRepository.StorageIdFieldName, serviceId);
        // The single storage-id filter is added to a fresh filter collection, the form
        // GetScansByCustomFilters expects.
        var filters = scanAdvancedRepository.AddCustomFilter(null, serviceIdFilter);

        var scans = await scanAdvancedRepository.GetScansByCustomFilters(filters, cancellationToken);

        // There is no scan
        if (scans.Count == 0)
        {
            // With no scans the method returns early, so no delete command is sent and no audit
            // entry is written.
            logger.LogWarning("No scans found for storage {StorageId}, skipping cleanup.", serviceId);
            return;
        }

        // Step 2: Send the delete command to delete scans
        var scanIds = scans.Select(scan => scan.Id).ToList();
        // All scan ids go into one command, and the user info is passed along for the delete
        // handler.
        var request = new DeleteScansCommandRequest
        {
            ScanIds = scanIds,
            UserInfo = userInfo
        };

        var result = await mediator.Send(request, cancellationToken);

        // Step 3: Handle the result
        if (result.Result != DeleteScansCommandResponse.ResultType.Success)
        {
            // A failed delete is only logged; nothing is thrown.
            logger.LogError("Failed to delete scans for service {StorageId}: {ErrorMessage}", serviceId,result.ResponseMessage);
        }

        // The audit entry is written after the result check whatever the delete result was, under
        // the user name from userInfo.
        await auditLogger.Log(LogLevel.Information, LogType.CONNECTION_DELETE, userInfo.UserName, $"Deleted all scans for connection: {serviceId}", cancellationToken);
    }

    public async Task UpdateWorkflowsAfterServiceNameChange(string serviceId, string newServiceName, CancellationToken cancellationToken = default)
    {
        // Only forwards to the scan rename update, which handles and logs its own errors.
        await UpdateScansAfterServiceNameChange(serviceId, newServiceName, cancellationToken);
    }

  
    /// <summary>
    /// Update ExtendedProperties for each scan record with a new service name
    /// </summary>
    /// <param name="serviceId">The service UUID</param>
    /// <param name="newServiceName">The new service name for UI</param>
    /// <param name="cancellationToken">Cancellation token for aborting service calls</param>
    private async Task UpdateScansAfterServiceNameChange(string serviceId, string newServiceName, CancellationToken cancellationToken = default)
    {
        // The outer catch logs any failure of the query or loop, so callers never see an exception
        // from a rename update.
        try
        {
            // Uses the same storage-id filter as scan deletion to find every scan of the service.
            var serviceIdFilter = scanAdvancedRepository.CreateCustomFilter(scanAdvancedRepository.StorageIdFieldName, serviceId);
            var filters = scanAdvancedRepository.AddCustomFilter(null, serviceIdFilter);
            var scans = await scanAdvancedRepository.GetScansByCustomFilters(filters, cancellationToken);

            if (scans.Count == 0)
            {
                logger.LogDebug("No scans found for service {ServiceId}, skipping scan record updates.", serviceId);
                return;
            }

            logger.LogDebug("Found {ScanCount} scan records to update with new service name '{ServiceName}'", scans.Count, newServiceName);

            var updatedCount = 0;
            foreach (var scan in scans)
            {
                var currentExtendedProperties = scan.ScanExtProps;
                // Scans with no extended properties, or already showing the new name, are skipped
                // without sending a command, so repeating a rename with the same name updates
                // nothing.
                if (currentExtendedProperties == null || currentExtendedProperties.ServiceName == newServiceName)
                    continue;

                try
                {
                    // A new AdditionalProperties object is built with the new name and each listed
                    // property copied from the current one, and the update command receives this
                    // whole object.
                    var updatedExtendedProperties = new AdditionalProperties
                    {
                        ServiceName = newServiceName,
                        Connection = currentExtendedProperties.Connection,
                        Organization = currentExtendedProperties.Organization,
                        PackageType = currentExtendedProperties.PackageType,
                        ScanTargetPath = currentExtendedProperties.ScanTargetPath,
                        ProtocolType = currentExtendedProperties.ProtocolType,
                        RepositoryId = currentExtendedProperties.RepositoryId,
                        RepositoryName = currentExtendedProperties.RepositoryName,
                        RepositoryReference = currentExtendedProperties.RepositoryReference,
                        RepositoryRevision = currentExtendedProperties.RepositoryRevision,
                        RepositoryType = currentExtendedProperties.RepositoryType,
                        WorkflowId = currentExtendedProperties.WorkflowId,
                        WorkflowName = currentExtendedProperties.WorkflowName
                    };

                    var updateResponse = await mediator.Send(new UpdateScanCommand
                    {
                        ScanId = scan.Id,
                        AdditionalProperties = updatedExtendedProperties
                    }, cancellationToken);

                    // Only successful responses are counted; failed ones are logged with the error
                    // message and the loop moves on.
                    if (updateResponse.Success)
                    {
                        updatedCount++;
                        logger.LogDebug("Updated scan record {ScanId} with new service name '{ServiceName}'", scan.Id, newServiceName);
                    }
                    else
                    {
                        logger.LogError("Failed to update scan record {ScanId} with new service name '{ServiceName}': {Error}",
                            scan.Id, newServiceName, updateResponse.ErrorMessage);
                    }
                }
                catch (Exception ex)
                {
                    // The per-scan catch keeps one failing scan from stopping the remaining
                    // updates.
                    logger.LogError(ex, "Error updating service name in scan record {ScanId}", scan.Id);
                }
            }

            // The count reports only successful updates; for example, 5 scans where 2 already have
            // the name and 1 update fails logs "2 of 5".
            logger.LogInformation("Successfully updated {UpdatedCount} of {TotalCount} scan records with new service name '{ServiceName}'",
                updatedCount, scans.Count, newServiceName);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error updating service name in scan records for service {ServiceId}", serviceId);
        }
    }

    /// <summary>
    /// Processes credential updates by merging user-provided values with existing stored ones, while preserving
    /// hidden values that the user did not modify.
    /// </summary>
    public string ProcessCredentialsUpdate(string updatedCredentials, string storedCredentials)
    {
        // Both inputs must be valid JSON objects: Parse throws JsonException on malformed text,
        // and EnumerateObject throws InvalidOperationException when the root is not an object.
        var updatedCredsJson = JsonDocument.Parse(updatedCredentials);
        var storedCredsJson = JsonDocument.Parse(storedCredentials);

        // Keys are compared case-insensitively, so "Password" and "password" are the same key, and
        // a repeated key within one document keeps its last value.
        var updatedDict = new Dictionary<string, JsonElement>(StringComparer.OrdinalIgnoreCase);
        var storedDict = new Dictionary<string, JsonElement>(StringComparer.OrdinalIgnoreCase);

        //map updated credentials 
        foreach (var property in updatedCredsJson.RootElement.EnumerateObject())
        {
            updatedDict[property.Name] = property.Value;
        }


        //map stored credentials 
        foreach (var property in storedCredsJson.RootElement.EnumerateObject())
        {
            storedDict[property.Name] = property.Value;
        }

        // Every updated key overwrites the stored value unless their string forms match; keys
        // present only in the stored credentials are kept, so fields the user left out survive the
        // update.
        foreach (var kvp in updatedDict)
        {
            if (storedDict.TryGetValue(kvp.Key, out var storedValue))
            {
                // JsonElement.ToString gives the plain value for strings and the raw JSON text
                // otherwise, so stored {"port":1} and updated {"port":"1"} compare equal and the
                // stored number is kept.
                if (storedValue.ToString() == kvp.Value.ToString())
                {
                    continue;
                }
            }

            // Assigning through the indexer to an existing key keeps the stored key's casing; for
            // example, stored {"User":"a","Secret":"x"} and updated {"user":"b"} give
            // {"User":"b","Secret":"x"}.
            storedDict[kvp.Key] = kvp.Value;
        }
        // The merged dictionary is written back as a single compact JSON object.
        return JsonSerializer.Serialize(storedDict, UpdateServiceJsonOption);
    }

    public bool IsProtocolTypeValid(NewStorage service)
    {
        // Every protocol except UnknownProtocol counts as valid.
        return service.StorageType.ProtocolType != StorageProtocolType.UnknownProtocol;
    }

    private async Task<StorageCredentials?> DeserializeCredentials(NewStorage service, CancellationToken cancellationToken)
    {
        // Looks up the account again from the cached provider rather than reusing any earlier
        // result.
        var account = await accountCachedProvider.GetById(service.AccountId, cancellationToken);
        if (account is null || string.IsNullOrEmpty(account.Credentials))
        {
            // A missing account or empty credentials is logged and yields null, which makes
            // GetService return null.
            logger.LogError("Unable to deserialize credentials for service {ServiceName}", service.Name);
            return null;
        }

        // Property names match case-insensitively; the JSON literal null deserializes to null, and
        // malformed JSON makes JsonSerializer throw JsonException.
        return JsonSerializer.Deserialize<StorageCredentials>(account.Credentials, JsonSerializerHelper.CaseInsensitiveSerializerOptions);
    }
}
