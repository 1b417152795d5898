using Jalridex.Mddso.Api.Models;
using Mddso.Common.Events.Discovery;
using Mddso.Common.Models.Pagination;
using Mddso.Common.RpcResponses;

namespace Jalridex.Mddso.Api.Helpers.Services;

/// <summary>
/// Interface for ServiceContentHelper, containing methods to interact with service content.
/// </summary>
public interface IServiceContentHelper
{
    /// <summary>
    /// Retrieves the service content based on the provided parameters.
    /// </summary>
    /// <param name="storageMessage">The message containing storage information.</param>
    /// <param name="filter">Dynamic filter object provided from API.</param>
    /// <param name="userId">Optional user ID to further refine the search.</param>
    /// <param name="search">Optional search string to filter the content.</param>
    /// <param name="pagination">Optional object specifying pagination settings.</param>
    /// <param name="prioritizedRepositories">Optional list of prioritized repositories to search first.</param>
    /// <param name="cancellationToken">A CancellationToken to observe while waiting for the task to complete.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains the service content.</returns>
    public Task<ServiceContent> Get(
        StorageMessage storageMessage,
        string filter = null,
        string userId = null,
        string search = null,
        Pagination pagination = null,
        List<PrioritizedRepositories> prioritizedRepositories = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Retrieves the repository references based on the provided parameters.
    /// </summary>
    /// <param name="search">Optional search string to filter the content.</param>
    /// <param name="pagination">Optional object specifying pagination settings.</param>
    /// <param name="cancellationToken">A CancellationToken to observe while waiting for the task to complete.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains the repository references.</returns>
    public Task<EnumerateRepositoryReferenceResponse> GetReferences(GetReferencesRequest request,
        string search = null, Pagination pagination = null, CancellationToken cancellationToken = default);
}
