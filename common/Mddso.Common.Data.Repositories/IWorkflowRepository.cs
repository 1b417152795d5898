using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Repositories.Generics;

namespace Mddso.Common.Data.Repositories;

/// <summary>
/// Stored workflows. Deleted workflows stay in the table, flagged, and are left out unless asked for.
/// </summary>
public interface IWorkflowRepository
{
    /// <summary>
    /// The workflow with this id, deleted or not, or null.
    /// </summary>
    Task<Workflow?> GetById(string id, CancellationToken cancellationToken = default);

    /// <summary>
    /// Every workflow, oldest first.
    /// </summary>
    Task<List<Workflow>> GetAll(bool includeDeleted, CancellationToken cancellationToken = default);

    /// <summary>
    /// One page (0-based Page of PageSize, oldest first unless SortBy names a property).
    /// </summary>
    Task<List<Workflow>> GetAll(QueryOptions queryOptions, bool includeDeleted, CancellationToken cancellationToken = default);

    Task<long> CountAll(bool includeDeleted, CancellationToken cancellationToken = default);

    /// <summary>
    /// False when a workflow with this id already exists.
    /// </summary>
    Task<bool> Create(Workflow workflow, CancellationToken cancellationToken = default);

    /// <summary>
    /// Replaces every stored field of workflow <paramref name="id"/> (except its id and creation
    /// time) with those of <paramref name="workflow"/>; false when there is no such workflow.
    /// </summary>
    Task<bool> UpdateById(string id, Workflow workflow, CancellationToken cancellationToken = default);

    /// <summary>
    /// True when a workflow with this id is stored and not deleted.
    /// </summary>
    Task<bool> ExistsInDb(string id, CancellationToken cancellationToken = default);

    /// <summary>
    /// True when a workflow that is not deleted has a Jira remediation using this Jira connection.
    /// </summary>
    Task<bool> IsJiraIdInUse(string jiraId, CancellationToken cancellationToken = default);

    /// <summary>
    /// True when a workflow that is not deleted has a Teams remediation using this Teams connection.
    /// </summary>
    Task<bool> IsTeamsIdInUse(string teamsId, CancellationToken cancellationToken = default);
}
