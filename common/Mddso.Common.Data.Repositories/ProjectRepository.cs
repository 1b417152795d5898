/*
 * Keeps projects and their links to workflows and storages in EF Core, with one context per call.
 * Reads load both link collections with split queries. Attaching and detaching first Touch the
 * project, which stamps LastUpdated in SQL and also checks that the project exists. Attaching then
 * inserts only link rows that are not yet stored, inside a transaction. Update writes only the
 * name and timestamps, so links change only through the attach and detach methods.
 */
using Mddso.Common.Data.Contexts;
using Mddso.Common.Data.Entities;
using Microsoft.EntityFrameworkCore;

namespace Mddso.Common.Data.Repositories;

/// <inheritdoc cref="IProjectRepository" />
public sealed class ProjectRepository(IDbContextFactory<CommonDbContext> contextFactory) : IProjectRepository
{
    public async Task<Project?> GetById(string id, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        return await WithLinks(context).FirstOrDefaultAsync(p => p.Id == id, cancellationToken);
    }

    public async Task<List<Project>> GetAll(CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        // Ties on CreatedAt are broken by Id, so the order of the list is fixed.
        return await WithLinks(context).OrderBy(p => p.CreatedAt).ThenBy(p => p.Id).ToListAsync(cancellationToken);
    }

    public async Task<bool> Create(Project project, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        // An existing id returns false instead of throwing.
        if (await context.Projects.AnyAsync(p => p.Id == project.Id, cancellationToken))
        {
            return false;
        }

        // Link rows are stamped with the project's id before Add, so they are inserted with it
        // whatever the caller set.
        foreach (var link in project.ProjectWorkflows)
        {
            link.ProjectId = project.Id;
        }

        foreach (var link in project.ProjectStorages)
        {
            link.ProjectId = project.Id;
        }

        context.Projects.Add(project);
        return await context.SaveChangesAsync(cancellationToken) > 0;
    }

    public async Task<bool> Update(string id, Project project, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        // ExecuteUpdate runs one SQL UPDATE on the project row only. CreatedAt is overwritten with
        // whatever the caller passes, and links are untouched.
        var name = project.Name;
        var createdAt = project.CreatedAt;
        var lastUpdated = project.LastUpdated;
        return await context.Projects.Where(p => p.Id == id)
            .ExecuteUpdateAsync(s => s
                .SetProperty(p => p.Name, name)
                .SetProperty(p => p.CreatedAt, createdAt)
                .SetProperty(p => p.LastUpdated, lastUpdated), cancellationToken) > 0;
    }

    public async Task<bool> Delete(string id, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        return await context.Projects.Where(p => p.Id == id).ExecuteDeleteAsync(cancellationToken) > 0;
    }

    public Task<bool> AttachWorkflows(string projectId, IEnumerable<string> workflowIds,
        CancellationToken cancellationToken = default) =>
        Attach(projectId, workflowIds, c => c.ProjectWorkflows, pw => pw.WorkflowId,
            id => new ProjectWorkflow { ProjectId = projectId, WorkflowId = id }, cancellationToken);

    public async Task<bool> DetachWorkflows(string projectId, IEnumerable<string> workflowIds,
        CancellationToken cancellationToken = default)
    {
        // The ids are made distinct before the delete.
        var ids = workflowIds.Distinct().ToList();
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        // When the project does not exist this returns false before anything is deleted. Otherwise
        // LastUpdated is stamped even if no link is removed.
        if (!await Touch(context, projectId, cancellationToken))
        {
            return false;
        }

        // Ids that are not linked to the project are ignored.
        await context.ProjectWorkflows.Where(pw => pw.ProjectId == projectId && ids.Contains(pw.WorkflowId))
            .ExecuteDeleteAsync(cancellationToken);
        return true;
    }

    public Task<bool> AttachStorages(string projectId, IEnumerable<string> storageIds,
        CancellationToken cancellationToken = default) =>
        Attach(projectId, storageIds, c => c.ProjectStorages, ps => ps.StorageId,
            id => new ProjectStorage { ProjectId = projectId, StorageId = id }, cancellationToken);

    public async Task<bool> DetachStorages(string projectId, IEnumerable<string> storageIds,
        CancellationToken cancellationToken = default)
    {
        var ids = storageIds.Distinct().ToList();
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        // Same order as DetachWorkflows: a missing project returns false, and an existing one is
        // stamped before its storage links are deleted.
        if (!await Touch(context, projectId, cancellationToken))
        {
            return false;
        }

        await context.ProjectStorages.Where(ps => ps.ProjectId == projectId && ids.Contains(ps.StorageId))
            .ExecuteDeleteAsync(cancellationToken);
        return true;
    }

    private async Task<bool> Attach<TLink>(string projectId, IEnumerable<string> ids,
        Func<CommonDbContext, DbSet<TLink>> links, Func<TLink, string> linkedId, Func<string, TLink> create,
        CancellationToken cancellationToken)
        where TLink : class
    {
        // Duplicate ids are dropped, so [w1,w2,w2] asks for w1 and w2 once.
        var wanted = ids.Distinct().ToList();
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        // The touch, the read of existing links and the insert share this transaction. If it is
        // disposed uncommitted, all of them roll back.
        await using var transaction = await context.Database.BeginTransactionAsync(cancellationToken);
        if (!await Touch(context, projectId, cancellationToken))
        {
            return false;
        }

        var set = links(context);
        // Reads the project's existing links through the property named "ProjectId".
        // nameof(ProjectWorkflow.ProjectId) is used for both link types, so ProjectStorage needs a
        // property of that same name.
        var existing = (await set.AsNoTracking()
                .Where(l => EF.Property<string>(l, nameof(ProjectWorkflow.ProjectId)) == projectId)
                .ToListAsync(cancellationToken))
            .Select(linkedId)
            .ToHashSet(StringComparer.Ordinal);
        // Only ids not already linked are added. With w1 stored and [w1,w2] wanted, only w2 is
        // inserted.
        set.AddRange(wanted.Where(id => !existing.Contains(id)).Select(create));
        await context.SaveChangesAsync(cancellationToken);
        await transaction.CommitAsync(cancellationToken);
        // Returns true even when every id was already linked and nothing was inserted.
        return true;
    }

    /// <summary>
    /// Sets the project's LastUpdated; false when there is no such project.
    /// </summary>
    private static async Task<bool> Touch(CommonDbContext context, string projectId, CancellationToken cancellationToken)
    {
        var now = DateTime.UtcNow;
        // Runs at once as SQL, outside change tracking, and the affected-row count doubles as the
        // existence check.
        return await context.Projects.Where(p => p.Id == projectId)
            .ExecuteUpdateAsync(s => s.SetProperty(p => p.LastUpdated, now), cancellationToken) > 0;
    }

    /// <summary>
    /// Split query: each link collection is loaded with its own SQL statement instead of one joined
    /// query.
    /// </summary>
    private static IQueryable<Project> WithLinks(CommonDbContext context) =>
        context.Projects.AsNoTracking()
            .Include(p => p.ProjectWorkflows)
            .Include(p => p.ProjectStorages)
            .AsSplitQuery();
}
