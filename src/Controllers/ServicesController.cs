/*
 * Exposes HTTP endpoints that add, update, list, read, delete and inspect service connections,
 * each behind an administrative policy, with add and update also requiring an active licence.
 * Adding, listing and top-risky lookups are sent to mediator handlers. The other actions first
 * load the stored service record through the storage client, then act on it through event-bus RPCs
 * and the service helper. Credentials live on an account linked to the service by AccountId, read
 * from the cached account provider or, in the bulk references call, from one all-accounts query.
 * Each published event carries the tenant id from the tenant provider, and update and delete chain
 * several RPCs whose order decides what is left changed when a step fails.
 */
using System.ComponentModel.DataAnnotations;
using System.Security.Claims;
using Asp.Versioning;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Mddso.Common.Events;
using Mddso.Common.Events.Accounts;
using Mddso.Common.Events.Connections;
using Mddso.Common.Events.Discovery;
using Mddso.Common.Helpers;
using Mddso.Common.Models;
using Mddso.Common.Models.Pagination;
using Mddso.Core.Common.Dtos;
using jalridex.mdss.eventbus.common;
using Jalridex.Mddso.Api.Dtos;
using Jalridex.Mddso.Api.Dtos.ScanConfiguration;
using Jalridex.Mddso.Api.Dtos.Service;
using Jalridex.Mddso.Api.EventBus;
using Jalridex.Mddso.Api.EventBus.Events.Storage;
using Jalridex.Mddso.Api.EventBus.Events.Storage.RpcResponses;
using Jalridex.Mddso.Api.Exceptions;
using Jalridex.Mddso.Api.Extensions;
using Jalridex.Mddso.Api.Helpers.Services;
using Jalridex.Mddso.Api.Helpers.ScanHelpers;
using Mddso.Common.Services.Classes;
using Jalridex.Mddso.Api.Mediator;
using Jalridex.Mddso.Api.Mediator.Scans.TopRisky;
using Jalridex.Mddso.Api.Mediator.Service.AddService;
using Jalridex.Mddso.Api.Mediator.Service.GetServices;
using Jalridex.Mddso.Api.Models.PaginationQuery;
using Jalridex.Mddso.Api.Repositories;
using Mddso.Common.Events.Accounts.AccountDbQuery;
using Mddso.Common.Events.Accounts.UpdateAccount;
using jalridex.mdcs.common;
using HandlerResponse = Jalridex.Mddso.Api.Mediator.HandlerResponse;
using System.Text.Json;
using System.Text.Json.Nodes;
using jalridex.mdss.core.infrastructure;

namespace Jalridex.Mddso.Api.Controllers;

/// <summary>
/// Manage service connections
/// </summary>
[ApiController]
[Produces("application/json")]
[ApiVersion("1.0")]
[Route("api/[controller]")]
[Route("api/v{version:apiVersion}/[controller]")]
[Authorize(Policy = "HasAdministrativePrivileges")]
[Tags("Manage Services (Connections)")]
// ReSharper disable once ClassNeverInstantiated.Global
public class ServicesController(
    IMediator mediator,
    ILogger<ServicesController> logger,
    IEventBusService eventBusService,
    IServiceHelper serviceHelper,
    IStorageClient storageClient,
    IScanConfigurationHelper scanConfigurationHelper,
    ICacheRepository cacheRepository,
    IReadCachedProvider<AccountDto> accountCachedProvider,
    IEventBusTenantProvider tenantProvider) : ControllerBase
{
    /// <summary>
    /// Add a service
    /// </summary>
    [HttpPost]
    [ProducesResponseType(typeof(AddServiceResponseDto), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(AddServiceResponseDto), StatusCodes.Status400BadRequest)]
    [Authorize(Policy = "HasActiveLicense")]
    [EndpointSummary("Add a service")]
    public async Task<ActionResult<AddServiceResponseDto>> AddService(
        [FromBody] AddServiceDto addServiceDto,
        CancellationToken cancellationToken = default)
    {
        // Stops before any work if the caller has already cancelled; the same check opens every
        // endpoint below.
        cancellationToken.ThrowIfCancellationRequested();

        // The handler does the adding; the controller only copies the request fields and attaches
        // the caller's user info from GetUserInfo.
        var result = await mediator.Send(
            new AddServiceCommandRequest
            {
                Credentials = addServiceDto.Credentials,
                Name = addServiceDto.Name,
                ProtocolType = addServiceDto.ProtocolType,
                Source = addServiceDto.Source,
                UserInfo = this.GetUserInfo(),
                VendorType = addServiceDto.VendorType,
            },
            cancellationToken);

        // A null handler result gives a null Result, which matches no case and falls to the throw,
        // as does any unlisted ResultType value; on success only ServiceInformation is returned,
        // and on Error only the message string.
        return result?.Result switch
        {
            HandlerResponse.ResultType.Success => Ok(result.ServiceInformation),
            HandlerResponse.ResultType.Error => BadRequest(result.ResponseMessage),
            HandlerResponse.ResultType.InternalError => StatusCode(StatusCodes.Status500InternalServerError, result),
            HandlerResponse.ResultType.NotFound => NotFound(result),
            _ => throw new ArgumentOutOfRangeException($"Unexpected response type: {result?.Result}"),
        };
    }

    /// <summary>
    /// Update a service by ID
    /// </summary>
    [HttpPut("{serviceId}")]
    [ProducesResponseType(typeof(UpdateServiceResponseDto), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(UpdateServiceResponseDto), StatusCodes.Status400BadRequest)]
    [Authorize(Policy = "HasActiveLicense")]
    [EndpointSummary("Update a service by ID")]
    public async Task<ActionResult<UpdateServiceResponseDto>> UpdateService(
        [Required] string serviceId,
        [FromBody] UpdateServiceDto updateServiceDto,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Every update resets the service to the default scan configuration's workflow; when there
        // is no default, an empty string is sent as WorkflowId instead.
        var defaultScanConfiguration = await scanConfigurationHelper.GetDefaultScanConfiguration(cancellationToken);
        var defaultWorkflowId = defaultScanConfiguration?.Id ?? "";

        // Get old service and needed info from it
        var connectionService = await storageClient.GetStorageInfo(serviceId, cancellationToken)
        ?? throw new ServiceContentLoaderException("Failed to obtain storage information via RPC");

        // Deserialize the storage functionality information
        var storageFunctionality = StorageServiceFunctionalityFactory.FromJson(connectionService.StorageFunctionality);


        // A credentials change runs three RPC steps in a fixed order: test the built credentials,
        // save them on the account, then update the storage record below. If either of the first
        // two fails, the method returns 400 and nothing after it runs, so a failed test changes
        // nothing.
        if (updateServiceDto.HasNewCredentials)
        {
            // The cleared flag is serialized back into StorageFunctionality by the storage update
            // below, so the saved record no longer carries a validity verdict from the old token.
            storageFunctionality.CredentialsInformation.AuthenticationTokenIsValid = null;
            var oldAccount = await accountCachedProvider.GetById(connectionService.AccountId, cancellationToken);
            // The existing account must have stored credentials, because the new ones are built
            // from them; a missing account is reported the same way as an empty credentials field.
            if (oldAccount == null || string.IsNullOrEmpty(oldAccount.Credentials))
            {
                logger.LogError("{ErrorMessage}", "Unable to create a connection if the credentials field does not contain any information");
                return BadRequest(new UpdateServiceResponseDto
                {
                    Result = RpcResponse.ResultType.Error,
                    ResponseMessage = "Cannot create a service connection without valid credentials. Please provide authentication information."
                });
            }
            // A null Credentials in the request is passed as an empty string; the built value is
            // used both for the connection test and for the account update, so only tested
            // credentials get saved.
            var builtCreds = serviceHelper.ProcessCredentialsUpdate(updateServiceDto.Credentials ?? "", oldAccount.Credentials);
            //Test Connection 
            TestConnectionEventRpcResponse testConnectionEventResponse = await eventBusService.PublishRpc<TestConnectionEvent, TestConnectionEventRpcResponse>(new TestConnectionEvent
            {
                TenantId = tenantProvider.TenantId,
                ProtocolType = oldAccount.ProtocolType,
                Credentials = builtCreds,
                Service = connectionService,
                UserInfo = this.GetUserInfo()
            }, cancellationToken);//If connection was not successful, return Error 
            // Any result other than Success, including InternalError or NotFound, becomes a 400
            // with a fixed response key, while the test's message parameters are passed through
            // for the client.
            if (testConnectionEventResponse.Result != RpcResponse.ResultType.Success)
            {
                logger.LogError("Failed to update credentials entry for service with id: {ServiceId}", serviceId);

                return BadRequest(new UpdateServiceResponseDto
                {
                    Result = RpcResponse.ResultType.Error,
                    ResponseKey = "REST_API_MSG_INVALID_CONNECTION_CREDENTIALS",
                    ResponseMessage = "Unable to perform update because your credentials are expired or invalid.",
                    ResponseMessageParams = testConnectionEventResponse.ResponseMessageParams,
                });
            }

            // Reached only after a successful test; the account keeps its name, description,
            // vendor, protocol, auto-discovery and group, only Credentials changes, and the
            // credentials-file content is cleared.
            var updateAccountResponse = await eventBusService.PublishRpc<UpdateAccountEvent, UpdateAccountRpcResponse>(new UpdateAccountEvent
            {
                TenantId = tenantProvider.TenantId,
                AccountId = oldAccount.Id,
                AccountInformation = new UpdateAccountInformation
                {
                    Name = oldAccount.Name,
                    Description = oldAccount.Description,
                    Credentials = builtCreds,
                    ContentOfCredentialsFile = string.Empty,
                    VendorType = oldAccount.VendorType == null ? null : (VendorType)oldAccount.VendorType,
                    ProtocolType = oldAccount.ProtocolType,
                    AutoDiscovery = oldAccount.AutoDiscovery,
                    GroupId = oldAccount.GroupId
                },
                UserInfo = this.GetUserInfo()
            }, cancellationToken);

            // On failure the account RPC's own result, key, message and parameters are returned,
            // but always under a 400 status, even when its result is InternalError or NotFound.
            if (updateAccountResponse.Result != RpcResponse.ResultType.Success)
            {
                logger.LogError("Failed to update account entry for service with id: {ServiceId}", serviceId);

                return BadRequest(new UpdateServiceResponseDto
                {
                    Result = updateAccountResponse.Result,
                    ResponseKey = updateAccountResponse.ResponseKey,
                    ResponseMessage = updateAccountResponse.ResponseMessage,
                    ResponseMessageParams = updateAccountResponse.ResponseMessageParams
                });
            }
        }


        // Runs whether or not credentials changed. Only Name comes from the request; source,
        // vendor, protocol, account and group are copied from the stored record. The status is set
        // to Healthy, and Credentials is left empty since credentials are saved on the account
        // above.
        UpdateStorageEventRpcResponse updateStorageEventRpcResponse = await eventBusService.PublishRpc<UpdateStorageEvent, UpdateStorageEventRpcResponse>(
            new UpdateStorageEvent
            {
                TenantId = tenantProvider.TenantId,
                StorageId = serviceId,
                StorageInformation = new StorageInformation
                {
                    Name = updateServiceDto.Name,
                    Source = connectionService.Source,
                    VendorType = connectionService.StorageType.VendorType,
                    ProtocolType = connectionService.StorageType.ProtocolType,
                    StorageFunctionality = JsonSerializer.Serialize(storageFunctionality),
                    AccountId = connectionService.AccountId,
                    GroupId = connectionService.GroupId,
                    WorkflowId = defaultWorkflowId,
                    StorageStatus = new jalridex.mdss.core.infrastructure.StorageStatus
                    {
                        StatusType = jalridex.mdss.core.infrastructure.StorageStatusType.Healthy
                    },
                    Credentials = string.Empty
                },
                UserInfo = this.GetUserInfo()
            }, cancellationToken);


        logger.LogInformation("UpdateStorageEvent successfully sent");

        // Update workflow isolation rules if service name has changed
        if (connectionService.Name != updateServiceDto.Name && updateStorageEventRpcResponse.Result == RpcResponse.ResultType.Success)
        {
            // Workflow references are renamed only when the name actually changed and the storage
            // update succeeded; a failure here is logged and swallowed, so the response still
            // reflects the storage update alone.
            try
            {
                await serviceHelper.UpdateWorkflowsAfterServiceNameChange(serviceId, updateServiceDto.Name, cancellationToken);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error updating workflow references for renamed service {ServiceId} to {NewName}",
                    serviceId, updateServiceDto.Name);
                // Don't fail the service update if workflow updates fail
            }
        }

        // Converted into the endpoint's DTO so the same result drives both the status code and the
        // body.
        var response = updateStorageEventRpcResponse.ToUpdateServiceResponseDto();

        // Maps each RPC result to its HTTP status, e.g. NotFound gives 404 with the full DTO as
        // body; an unlisted ResultType throws instead of returning.
        return response.Result switch
        {
            RpcResponse.ResultType.Success => Ok(response),
            RpcResponse.ResultType.Error => BadRequest(response),
            RpcResponse.ResultType.InternalError => StatusCode(StatusCodes.Status500InternalServerError, response),
            RpcResponse.ResultType.NotFound => NotFound(response),
            _ => throw new ArgumentOutOfRangeException($"Unexpected response type: {response.Result}"),
        };
    }

    /// <summary>
    /// Get all services
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(GetServicesDto), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(GetServicesDto), StatusCodes.Status206PartialContent)]
    [ProducesResponseType(typeof(RpcResponse), StatusCodes.Status400BadRequest)]
    [EndpointSummary("Get all services")]
    public async Task<ActionResult<GetServicesDto>> GetServices(
        [FromQuery(Name = "content")] bool? includeContent,
        [FromQuery(Name = "type")] ProtocolType[] types,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // A missing content flag means false, and the requested protocol types are copied into the
        // query's collection.
        var result = await mediator.Send(new GetServicesQuery
        {
            IncludeContent = includeContent ?? false,
            Types = [..types],
            UserInfo = this.GetUserInfo(),
        },
        cancellationToken);

        // The handler's result is returned as 200 without being inspected.
        return Ok(result);
    }

    /// <summary>
    /// Get a service by ID
    /// </summary>
    [HttpGet("{serviceId}")]
    [ProducesResponseType(typeof(GetServiceDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [EndpointSummary("Get a service by ID")]
    public async Task<ActionResult<GetServiceDto>> GetService(
        [Required] string serviceId,
        [FromQuery(Name = "content")] bool? includeContent,
        [FromQuery(Name = "Search")] string? search = null,
        [FromQuery] PaginationQueryOptions? options = null,
        [FromQuery(Name = "PrioritizedRepositoriesReference")] string? prioritizedRepositoriesReference = null,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The search term is checked only when given: a null search skips the minimum-length rule,
        // while an empty string is still checked and fails whenever the minimum is above zero.
        if (search != null)
        {
            if (search.Length < Constants.ValidationConstants.MinSearchLength)
            {
                return BadRequest($"Search must be at least {Constants.ValidationConstants.MinSearchLength} characters");
            }
        }

        // An unknown service id throws here rather than returning 404, and the throw sits outside
        // the try below, so the exception leaves the action.
        var service = await storageClient.GetStorageInfo(serviceId, cancellationToken)
        ?? throw new ServiceContentLoaderException("Failed to deserialize getStorageByIdResponse Content");

        // The caller's NameIdentifier claim is passed to the helper as the user id, or an empty
        // string when the claim is absent.
        var userId = HttpContext.User.FindFirstValue(System.Security.Claims.ClaimTypes.NameIdentifier) ?? "";
        
        // The priority list is read from the cache only when a reference key is given; otherwise
        // null goes to the helper.
        List<PrioritizedRepositories>? sortPrioritizedRepositories = string.IsNullOrWhiteSpace(prioritizedRepositoriesReference)
            ? null
            : await cacheRepository.GetValue<List<PrioritizedRepositories>>(prioritizedRepositoriesReference, cancellationToken);
        
        Pagination? pagination;
        // Invalid paging input surfaces as ArgumentException and becomes a 400 with its message;
        // when options is null, each paging parameter is passed as null.
        try
        {
            pagination = PaginationHelper.GetPaginationParameters(
                pageSize: options?.PageSize,
                pageNumber: options?.Page,
                cursor: options?.Cursor,
                filter: options?.FilterValue
            );
        }
        catch (ArgumentException ex)
        {
            return BadRequest(ex.Message);
        }

        try
        {
            var initialSource = await serviceHelper.GetService(service, includeContent, userId, search, pagination, sortPrioritizedRepositories, cancellationToken);
            
            // Chooses the reply from the Repositories and ResponseMessage nodes. No helper result,
            // or no Repositories and no message, gives 404. An empty array with no message gives
            // 400, and an empty array with a message returns just that message. Anything else
            // returns the whole result, including a missing Repositories node beside a message.
            // For example, Repositories = [] with ResponseMessage = "x" returns 200 with "x".
            return initialSource?.Source["Repositories"] switch
            {
                null when initialSource?.Source["ResponseMessage"] is null => NotFound(),
                JsonArray { Count: 0 } when initialSource.Source["ResponseMessage"] is null => BadRequest("ERROR: Your connection token has expired or is invalid"),
                JsonArray { Count: 0 } when initialSource.Source["ResponseMessage"] is not null => Ok(initialSource.Source["ResponseMessage"]),
                _ => Ok(initialSource)
            };
        }
        catch (Exception ex)
        {
            // Any exception from the helper or the switch, cancellation included, becomes a 400
            // carrying the exception message.
            return BadRequest(ex.Message);
        }
    }



    /// <summary>
    /// Delete a service by ID
    /// </summary>
    /// <param name="serviceId">The ID of the service to delete</param>
    [HttpDelete("{serviceId}")]
    [ProducesResponseType(typeof(RpcResponse), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [EndpointSummary("Delete a service by ID")]
    public async Task<ActionResult<RpcResponse>> DeleteService(
        [Required] string serviceId,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // One user-info value is shared by both delete events and the scan cleanup.
        var userInfo = this.GetUserInfo();
        var deleteStorageEvent = new DeleteStorageEvent
        {
            TenantId = tenantProvider.TenantId,
            StorageId = serviceId,
            UserInfo = userInfo
        };

        // The storage record is read before anything is deleted because it is where the account id
        // comes from; an unknown id throws here, before any RPC is sent.
        var serviceInfo = await storageClient.GetStorageInfo(serviceId, cancellationToken);
        var serviceInfoOrException = serviceInfo ?? throw new ServiceContentLoaderException("Failed to deserialize getStorageByIdResponse Content");
        var accountId = serviceInfoOrException.AccountId;
        var deleteAccountEvent = new global::Mddso.Common.Events.Accounts.DeleteAccount.DeleteAccountEvent
        {
            TenantId = tenantProvider.TenantId,
            AccountId = accountId,
            UserInfo = userInfo
        };
        // Storage is deleted before its account. A storage failure returns at once with the
        // account untouched, while an account failure returns after the storage record is already
        // gone.
        var deleteStorageResponse = await eventBusService.PublishRpc<DeleteStorageEvent, DeleteServiceRpcResponse>(deleteStorageEvent, cancellationToken);
        if (deleteStorageResponse.Result is not RpcResponse.ResultType.Success)
        {
            return deleteStorageResponse.ToActionResult();
        }
        var deleteAccountResponse = await eventBusService.PublishRpc<global::Mddso.Common.Events.Accounts.DeleteAccount.DeleteAccountEvent, global::Mddso.Common.Events.Accounts.DeleteAccount.DeleteAccountRpcResponse>(deleteAccountEvent, cancellationToken);
        if (deleteAccountResponse.Result is not RpcResponse.ResultType.Success)
        {
            return deleteAccountResponse.ToActionResult();
        }
        // Clean up workflow isolation rules after successful service deletion
        await serviceHelper.UpdateWorkflowsAfterServiceDeletion(serviceId, cancellationToken);
        // Workflow and scan cleanup run only after both deletions succeed, in that order, and are
        // not wrapped in a try, so an exception from either leaves the action after the deletions
        // are done.
        await serviceHelper.CleanUpScansAfterServiceDeletion(serviceId, userInfo, cancellationToken);

        // The storage deletion's response forms the reply; the account deletion's result is used
        // only to stop on failure.
        return deleteStorageResponse.ToActionResult();
    }

    /// <summary>
    /// Get service references by service ID
    /// </summary>
    [HttpGet("{serviceId}/references")]
    [ProducesResponseType(typeof(GetServiceReferencesResponseDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [EndpointSummary("Get service references by service ID")]
    public async Task<ActionResult<GetServiceReferencesResponseDto>> GetServiceReferences(
        [Required] string serviceId,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Get service Information
        var service = await storageClient.GetStorageInfo(serviceId, cancellationToken);

        // An unknown service id is answered here with 400 and no body.
        if (service == null)
        {
            logger.LogError("Service Id not found !");
            return BadRequest();
        }

        // Get The Branches of a repository from a connection

        // Generate references with references list
        var serviceData = await serviceHelper.GetService(service, true, null, null, null, null, cancellationToken);

        // Ids are collected from the helper's full listing, which is requested with content and
        // without a user id, search, paging or priority list.
        var ids = new List<string>();

        // A missing helper result, or a Repositories node that is not an array, leaves the id list
        // empty, so no references are fetched and the reply has an empty array.
        var repositoriesNodes = serviceData?.Source["Repositories"] as JsonArray;

        if (repositoriesNodes != null)
        {
            // Entries without an Id are skipped; GetValue<string> throws InvalidOperationException
            // if an Id is present but is not a JSON string.
            ids.AddRange(
                from repository in repositoriesNodes
                select repository?["Id"] into idNode
                where idNode != null
                select idNode.GetValue<string>());
        }

        // Credentials are read once from the service's account and shared by every repository
        // fetch below.
        var account = await accountCachedProvider.GetById(service.AccountId, cancellationToken);

        // A missing account and an account with empty credentials are treated the same, as 400.
        if (account == null || string.IsNullOrEmpty(account.Credentials))
        {
            logger.LogError("Could not obtain credentials details for service with ID : {ServiceId}", service.Id);
            return BadRequest("Could not obtain credentials details for service with ID: " + service.Id);
        }

        var credentials = account.Credentials;

        var repositoryBranchInfoList = new List<RepositoryReferenceData>();

        // One reference lookup per repository id, with no search or paging. Null results are
        // dropped, so a repository whose lookup returned nothing is left out of the reply rather
        // than listed empty.
        await FetchAndProcessData<GetRepositoryReferencesDto>(
            ids,
            async repositoryId => await serviceHelper.GetRepositoryReference(service, repositoryId, credentials, null, null, cancellationToken),
            branchesInfo =>
            {
                if (branchesInfo != null)
                {
                    repositoryBranchInfoList.Add(new RepositoryReferenceData
                    {
                        RepositoryId = branchesInfo.RepositoryId,
                        DefaultReference = branchesInfo.DefaultReference,
                        References = branchesInfo.References?.ToList()
                    });
                }
            },
            cancellationToken);

        // The array order follows which lookups finished first, not the order of the ids.
        var result = new GetServiceReferencesResponseDto
        {
            ServiceId = service.Id,
            ServiceName = service.Name,
            RepositoryReferenceInfoArray = repositoryBranchInfoList,
        };

        return Ok(result);

    }
    
    
    /// <summary>
    /// Get service resources by service ID
    /// </summary>
    /// <param name="serviceId">The ID of the service</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>List of resources for the specified service</returns>
    [HttpGet("{serviceId}/resources")]
    [ProducesResponseType(typeof(GetServiceResourcesDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [EndpointSummary("Get service resources by service ID")]
    public async Task<ActionResult<IEnumerable<string>>> GetServiceResources(
        [Required] string serviceId,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // A cancellation raised inside this try is caught below and answered with 499, while one
        // already seen by the check above throws out of the action instead.
        try
        {
            // Get service information
            var service = await storageClient.GetStorageInfo(serviceId, cancellationToken);

            if (service == null)
            {
                logger.LogWarning("Service ID '{ServiceId}' was not found.", serviceId);
                // Unlike the references endpoints, an unknown id here gives 404.
                return NotFound("Service ID was not found.");
            }

            // Get service resources
            var serviceData = await serviceHelper.GetServiceResources(service, cancellationToken);

            // The helper's result is returned as 200 unchanged.
            return Ok(serviceData);
        }
        catch (ServiceContentLoaderException ex)
        {
            // Load failures from the helper are reported as 400 with the exception message, while
            // other exceptions below get a generic 500 text that leaves the message out.
            logger.LogError(ex, "Error occurred while fetching service resources for service ID '{ServiceId}'.", serviceId);
            return BadRequest(ex.Message);
        }
        catch (OperationCanceledException)
        {
            logger.LogWarning("Request was canceled for service ID '{ServiceId}'.", serviceId);
            return StatusCode(499, "Request was canceled."); // HTTP 499 = Client Closed Request
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Unexpected error occurred while fetching service resources for service ID '{ServiceId}'.", serviceId);
            return StatusCode(500, "An unexpected error occurred.");
        }
    }

    /// <summary>
    /// Get top-risky repositories for a specific service
    /// </summary>
    /// <param name="serviceId">The service ID</param>
    /// <param name="count">Maximum number of repositories to return</param>
    [HttpGet("{serviceId}/top-risky")]
    [ProducesResponseType(typeof(IEnumerable<TopRiskyRepositoryDto>), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status500InternalServerError)]
    [EndpointSummary("Get top-risky repositories for a service")]
    public async Task<ActionResult<IEnumerable<TopRiskyRepositoryDto>>> GetTopRiskyRepositoriesForService(
        [Required] string serviceId,
        [FromQuery] int? count = null,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // A null count is passed through to the query unchanged; the handler result is then mapped
        // to a status code with only TopRiskyRepositories as the body.
        var result = await mediator.Send(new GetTopRiskyRepositoriesByConnectionQuery
        { 
            ServiceId = serviceId,
            Count = count
        }, cancellationToken);

        // Return just the repositories portion
        return this.ReturnStatusCodesForHandlerResponse(result, r => r.TopRiskyRepositories);
    }

    /// <summary>
    /// Get service references by service ID and repository ID
    /// </summary>
    [HttpGet("{serviceId}/{repositoryId}/references")]
    [ProducesResponseType(typeof(GetServiceRepositoryReferencesDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [EndpointSummary("Get service references by service ID and repository ID")]
    public async Task<ActionResult<GetServiceRepositoryReferencesDto>> GetServiceRepositoryReferences(
        [Required] string serviceId,
        [Required] string repositoryId,
        [FromQuery] PaginationQueryOptions? options = null,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Get service Information
        var service = await storageClient.GetStorageInfo(serviceId, cancellationToken);

        // Unknown service ids give 400 with a message here, checked before paging is validated.
        if (service == null)
        {
            logger.LogError("Service id was not found!");
            return BadRequest("Service id was not found!");
        }

        Pagination? pagination;
        try
        {
            // Same paging parsing as in GetService: an ArgumentException becomes a 400 with its
            // message.
            pagination = PaginationHelper.GetPaginationParameters(
                pageSize: options?.PageSize,
                pageNumber: options?.Page,
                cursor: options?.Cursor,
                filter: options?.FilterValue
            );
        }
        catch (ArgumentException ex)
        {
            return BadRequest(ex.Message);
        }

        // Credentials come from the service's linked account under the same rule as the references
        // listing: no account or empty credentials gives 400.
        var account = await accountCachedProvider.GetById(service.AccountId, cancellationToken);

        if (account == null || string.IsNullOrEmpty(account.Credentials))
        {
            logger.LogError("Could not obtain credentials details for service with ID : {ServiceId}", service.Id);
            return BadRequest("Could not obtain credentials details for service with ID: " + service.Id);
        }

        var credentials = account.Credentials;

        // Unlike GetService's separate Search parameter, the search text here comes from
        // options.Search and is passed on as given, together with the parsed paging.
        var result = await serviceHelper.GetRepositoryReference(service, repositoryId, credentials, options?.Search, pagination, cancellationToken);

        // A null helper result gives an empty list and a total of 0, so a lookup that returns
        // nothing still answers 200.
        var dto = new GetServiceRepositoryReferencesDto
        {
            References = result?.References ?? [],
            TotalReferences = result?.TotalReferences ?? 0
        };

        return Ok(dto);
    }

    /// <summary>
    /// Add service references
    /// </summary>
    [HttpPost("references")]
    [ProducesResponseType(typeof(IEnumerable<GetServiceReferencesResponseDto>), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [EndpointSummary("Add service references")]
    public async Task<ActionResult<IEnumerable<GetServiceReferencesResponseDto>>> GetReferences(
    [FromBody] IEnumerable<GetServiceReferencesDto> serviceList,
    CancellationToken cancellationToken = default)
    {
        var result = new List<GetServiceReferencesResponseDto>();

        // All of the tenant's accounts are fetched in one RPC up front, so each service below is
        // matched to its account in memory instead of through one lookup per service.
        var accountEvent = new AccountDbQueryEvent { TenantId = tenantProvider.TenantId, DbQueryType = DbQueryType.GetAll };
        var rpcResponse = await eventBusService.PublishRpc<AccountDbQueryEvent, AccountDbQueryRpcResponse>(accountEvent, cancellationToken);

        // If the query returns no accounts at all, the request fails with 400 before any service
        // is looked up, even when the request list is empty.
        if (rpcResponse.ListContent == null || !rpcResponse.ListContent.Any())
        {
            logger.LogError("Could not obtain credentials details for services during workflow processing");
            return BadRequest("Could not obtain credentials details for services during workflow processing");
        }

        // Each JSON entry becomes an AccountDto. Entries that deserialize to null or have no Id
        // are dropped, and two entries with the same Id make ToDictionary throw ArgumentException.
        var accountsLookup = rpcResponse.ListContent
            .Select(e => JsonSerializer.Deserialize<AccountDto>(e))
            .Where(account => account?.Id != null)
            .ToDictionary(a => a!.Id, a => a);

        // Services are handled one after another, while the repositories of each service are
        // fetched concurrently by FetchAndProcessData.
        foreach (var service in serviceList)
        {
            var serviceInfo = await storageClient.GetStorageInfo(service.ServiceId, cancellationToken);

            // One unknown service id ends the whole request with 400, and results already built
            // for earlier services are not returned.
            if (serviceInfo == null)
            {
                logger.LogError("Service Id not found: {ServiceId}", service.ServiceId);
                return BadRequest("Service Id not found: " + service.ServiceId);
            }


            // One service whose protocol type the helper rejects ends the whole request with 204
            // and no body, even if other services were valid.
            if (!serviceHelper.IsProtocolTypeValid(serviceInfo))
            {
                return NoContent();
            }

            // A service whose account is not in the lookup leaves account null, so the next line
            // throws InvalidOperationException rather than returning a status code.
            accountsLookup.TryGetValue(serviceInfo.AccountId, out var account);

            var credentials = account?.Credentials ?? throw new InvalidOperationException("Cannot fetch credentials for connection with Id: " + serviceInfo.Id);

            var repositoryReferenceInfoList = new List<RepositoryReferenceData>();

            // Same per-repository fetch as GetServiceReferences, but over the repository ids the
            // caller supplied instead of the ids listed by the service.
            await FetchAndProcessData<GetRepositoryReferencesDto>(
                service.RepositoryIds.ToList(),
                async repositoryId => await serviceHelper.GetRepositoryReference(serviceInfo, repositoryId, credentials, null, null, cancellationToken),
                referenceInfo =>
                {
                    if (referenceInfo != null)
                    {
                        repositoryReferenceInfoList.Add(new RepositoryReferenceData
                        {
                            RepositoryId = referenceInfo.RepositoryId,
                            DefaultReference = referenceInfo.DefaultReference,
                            References = referenceInfo.References?.ToList()
                        });
                    }
                },
                cancellationToken);

            // ServiceId is echoed from the request, while ServiceName comes from the stored
            // record.
            result.Add(new GetServiceReferencesResponseDto
            {
                ServiceId = service.ServiceId,
                ServiceName = serviceInfo.Name,
                RepositoryReferenceInfoArray = repositoryReferenceInfoList,
            });
        }

        return Ok(result);
    }

    /// <summary>
    /// Runs fetchDataFunc for every id through the WhenAllThrottled extension, using the cap from
    /// ServiceQueryConstants, and hands each result to processDataAction.
    /// </summary>
    private static async Task FetchAndProcessData<T>(
        List<string> ids,
        Func<string, Task<T?>> fetchDataFunc,
        Action<T?> processDataAction,
        CancellationToken cancellationToken)
    {
        // Fetches run with at most 10 in flight at a time. The process callback runs right after
        // each fetch finishes, so results arrive in completion order, not in the order of the ids;
        // the callbacks run one at a time, as they add to lists that are not thread-safe.
        var processLock = new object();
        // The lock object is created per call, so it serializes callbacks only within this call;
        // fetches run outside the lock and can overlap.
        await ids.WhenAllThrottled(async id =>
        {
            var data = await fetchDataFunc(id);
            lock (processLock)
            {
                // Null results reach the callback as well, so each caller filters them itself.
                processDataAction(data);
            }
        }, Constants.ServiceQueryConstants.ServiceAsyncThreadCap, cancellationToken);
    }
}
