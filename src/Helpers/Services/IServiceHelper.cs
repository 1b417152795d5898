using Jalridex.Mddso.Api.Dtos.Service;
using Mddso.Common.Models.Pagination;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.Helpers.Services;

/// <summary>
/// Interface for ServiceHelper, containing methods to interact with services and repositories.
/// </summary>
public interface IServiceHelper
{
    /// <summary>
    /// Retrieves the service details along with content.
    /// </summary>
    /// <param name="withContent">Include service content. If false, ignores other parameters.</param>
    /// <param name="userId">Optional: User ID.</param>
    /// <param name="search">Optional search string to filter the content.</param>
    /// <param name="pagination">Optional object specifying pagination settings.</param>
    /// <param name="prioritizedRepositories">Optional list of prioritized repositories to search first.</param>
    /// <param name="cancellationToken">A CancellationToken to observe while waiting for the task to complete.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains the service details.</returns>
    public Task<GetServiceDto> GetService(
        NewStorage service,
        bool? withContent,
        string? userId = null, 
        string? search = null,
        Pagination? pagination = null,
        List<PrioritizedRepositories>? prioritizedRepositories = null,
        CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Retrieves the service details along with content.
    /// </summary>
    /// <param name="withContent">Include service content. If false, ignores other parameters.</param>
    /// <param name="includeAllRepositories">Include all repository references.</param>
    /// <param name="userId">Optional: User ID.</param>
    /// <param name="search">Optional search string to filter the content.</param>
    /// <param name="pagination">Optional object specifying pagination settings.</param>
    /// <param name="prioritizedRepositories">Optional list of prioritized repositories to search first.</param>
    /// <param name="cancellationToken">A CancellationToken to observe while waiting for the task to complete.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains the service details.</returns>
    public Task<GetServiceDto> GetService(
        NewStorage service,
        bool? withContent,
        bool includeAllRepositories,
        string? userId = null, 
        string? search = null,
        Pagination? pagination = null,
        List<PrioritizedRepositories>? prioritizedRepositories = null,
        CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Retrieves the service resource count.
    /// </summary>
    /// <param name="cancellationToken">A CancellationToken to observe while waiting for the task to complete.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains the service resource count.</returns>
    public Task<GetServiceResourcesDto> GetServiceResources(NewStorage service, CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Retrieves the service details along with the complete repository references.
    /// </summary>
    /// <param name="search">Optional search string to filter the content.</param>
    /// <param name="pagination">Optional object specifying pagination settings.</param>
    /// <param name="cancellationToken">A CancellationToken to observe while waiting for the task to complete.</param>
    /// <returns>A GetRepositoryReferencesDto with the service details with the repository references.</returns>
    public Task<GetRepositoryReferencesDto> GetRepositoryReference(
        NewStorage service,
        string repositoryId,
        string credentials,
        string? search = null,
        Pagination? pagination = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Updates the workflows after a service has been deleted, removing or updating any references to the deleted service.
    /// </summary>
    /// <param name="serviceId">The ID of the service that was deleted.</param>
    /// <param name="cancellationToken">A CancellationToken to observe while waiting for the task to complete.</param>
    public Task UpdateWorkflowsAfterServiceDeletion(
        string serviceId,
        CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Removes scans after a service has been deleted, cleaning up any associated scan data.
    /// </summary>
    /// <param name="serviceId">The ID of the service that was deleted.</param>
    /// <param name="cancellationToken">A CancellationToken to observe while waiting for the task to complete.</param>
    public Task CleanUpScansAfterServiceDeletion(
        string serviceId,
        UserInfo userInfo,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Updates the names of workflows that reference a service after the service name has changed.
    /// </summary>
    /// <param name="serviceId">The ID of the service whose name was changed.</param>
    /// <param name="newServiceName">The new name of the service.</param>
    /// <param name="cancellationToken">A CancellationToken to observe while waiting for the task to complete.</param>
    public Task UpdateWorkflowsAfterServiceNameChange(
        string serviceId,
        string newServiceName,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Processes the updated service credentials and manages their encryption status.
    /// </summary>
    /// <param name="updatedCredentials">The new credentials, which may be encrypted or masked.</param>
    /// <param name="storedCredentials">The existing stored credentials, which may be encrypted or in plain text.</param>
    /// <returns>The processed credentials, encrypted if needed or unchanged if matching.</returns>

    string ProcessCredentialsUpdate(string updatedCredentials, string storedCredentials);

        /// <summary>
    /// IsProtocolTypeValid
    /// </summary>
    /// <returns>Returns if the service protocol type is valid</returns>
    public bool IsProtocolTypeValid(NewStorage service);
    }
