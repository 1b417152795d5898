using Mddso.Common.Data.Entities;

namespace Mddso.Common.Data.Repositories;

/// <summary>
/// Projects and their workflow and storage links. Projects are read with their links.
/// </summary>
public interface IProjectRepository
{
    Task<Project?> GetById(string id, CancellationToken cancellationToken = default);

    /// <summary>
    /// Every project, oldest first.
    /// </summary>
    Task<List<Project>> GetAll(CancellationToken cancellationToken = default);

    /// <summary>
    /// Stores the project with the links it carries; false when the id is taken.
    /// </summary>
    Task<bool> Create(Project project, CancellationToken cancellationToken = default);

    /// <summary>
    /// Replaces the name and times of project <paramref name="id"/>; links are left as they are.
    /// False when there is no such project.
    /// </summary>
    Task<bool> Update(string id, Project project, CancellationToken cancellationToken = default);

    /// <summary>
    /// Deletes the project and its links; false when there is no such project.
    /// </summary>
    Task<bool> Delete(string id, CancellationToken cancellationToken = default);

    /// <summary>
    /// Adds the links not yet present; false when there is no such project.
    /// </summary>
    Task<bool> AttachWorkflows(string projectId, IEnumerable<string> workflowIds, CancellationToken cancellationToken = default);

    /// <summary>
    /// Removes these links (unknown ones are ignored); false when there is no such project.
    /// </summary>
    Task<bool> DetachWorkflows(string projectId, IEnumerable<string> workflowIds, CancellationToken cancellationToken = default);

    /// <inheritdoc cref="AttachWorkflows" />
    Task<bool> AttachStorages(string projectId, IEnumerable<string> storageIds, CancellationToken cancellationToken = default);

    /// <inheritdoc cref="DetachWorkflows" />
    Task<bool> DetachStorages(string projectId, IEnumerable<string> storageIds, CancellationToken cancellationToken = default);
}
