/*
 * Reads, counts, creates and updates workflow rows, and checks whether a Jira or Teams id is used
 * by any remediation. Every read goes through Query, which disables tracking and hides deleted
 * workflows unless includeDeleted is set; ExistsInDb and the remediation check also exclude
 * deleted workflows. Lists are ordered by CreatedAt and then by Id so their order is stable.
 * Create and UpdateById set the timestamps themselves, and each method works on its own context.
 */
using Mddso.Common.Data.Contexts;
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Repositories.Generics;
using Microsoft.EntityFrameworkCore;

namespace Mddso.Common.Data.Repositories;

/// <inheritdoc cref="IWorkflowRepository" />
public sealed class WorkflowRepository(IDbContextFactory<CommonDbContext> contextFactory) : IWorkflowRepository
{
    public async Task<Workflow?> GetById(string id, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        return await context.Workflows.AsNoTracking().FirstOrDefaultAsync(w => w.Id == id, cancellationToken);
    }

    /// <summary>
    /// Returns every workflow, oldest first, with Id breaking ties.
    /// </summary>
    public async Task<List<Workflow>> GetAll(bool includeDeleted, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        return await Query(context, includeDeleted)
            .OrderBy(w => w.CreatedAt).ThenBy(w => w.Id)
            .ToListAsync(cancellationToken);
    }

    public async Task<List<Workflow>> GetAll(QueryOptions queryOptions, bool includeDeleted,
        CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        var query = Query(context, includeDeleted);
        // A null, empty or whitespace search adds no condition; otherwise the trimmed text is
        // matched as a case-insensitive substring of Name or Description.
        if (!string.IsNullOrWhiteSpace(queryOptions.Search))
        {
            var pattern = $"%{queryOptions.Search.Trim()}%";
            query = query.Where(w => EF.Functions.ILike(w.Name, pattern) || EF.Functions.ILike(w.Description, pattern));
        }

        // SortBy is matched to a public property of Workflow ignoring case, and only value-type or
        // string properties qualify. The reflected name supplies the exact casing for EF.Property;
        // no match gives null.
        var sortName = queryOptions.SortBy is { Length: > 0 } sortBy
            ? typeof(Workflow).GetProperties().FirstOrDefault(p =>
                string.Equals(p.Name, sortBy, StringComparison.OrdinalIgnoreCase)
                && (p.PropertyType.IsValueType || p.PropertyType == typeof(string)))?.Name
            : null;
        // With no usable sort name the order falls back to CreatedAt. Id is always the tiebreaker,
        // so pages do not overlap.
        query = sortName is null
            ? query.OrderBy(w => w.CreatedAt).ThenBy(w => w.Id)
            : queryOptions.SortOrder == SortOrder.Descending
                ? query.OrderByDescending(w => EF.Property<object>(w, sortName)).ThenBy(w => w.Id)
                : query.OrderBy(w => EF.Property<object>(w, sortName)).ThenBy(w => w.Id);

        // The skip is page times page size, so EffectivePage 2 with EffectivePageSize 20 skips 40
        // rows and takes 20.
        return await query
            .Skip(queryOptions.EffectivePage * queryOptions.EffectivePageSize)
            .Take(queryOptions.EffectivePageSize)
            .ToListAsync(cancellationToken);
    }

    public async Task<long> CountAll(bool includeDeleted, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        // Uses the same deleted filter as GetAll and counts into a long.
        return await Query(context, includeDeleted).LongCountAsync(cancellationToken);
    }

    public async Task<bool> Create(Workflow workflow, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        // An existing id, deleted or not, makes Create return false without writing.
        if (await context.Workflows.AnyAsync(w => w.Id == workflow.Id, cancellationToken))
        {
            return false;
        }

        // CreatedAt and LastUpdated get the same UTC instant.
        workflow.CreatedAt = workflow.LastUpdated = DateTime.UtcNow;
        context.Workflows.Add(workflow);
        return await context.SaveChangesAsync(cancellationToken) > 0;
    }

    public async Task<bool> UpdateById(string id, Workflow workflow, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        // The stored row is loaded tracked; an unknown id returns false.
        var stored = await context.Workflows.FirstOrDefaultAsync(w => w.Id == id, cancellationToken);
        if (stored is null)
        {
            return false;
        }

        // Only the fields below are copied. Id and CreatedAt keep their stored values.
        stored.Name = workflow.Name;
        stored.Description = workflow.Description;
        stored.UserId = workflow.UserId;
        stored.ScanConfigurationId = workflow.ScanConfigurationId;
        // ToList gives the stored entity its own list instead of the caller's.
        stored.Remediations = workflow.Remediations.ToList();
        stored.Deleted = workflow.Deleted;
        stored.FileDiscoveryFilterConfiguration = workflow.FileDiscoveryFilterConfiguration;
        stored.CrossDomainTransfer = workflow.CrossDomainTransfer;
        stored.BlockedFileDefinition = workflow.BlockedFileDefinition;
        stored.FileRemediations = workflow.FileRemediations;
        // LastUpdated is set on every update. The method returns true once the row exists,
        // whatever changed.
        stored.LastUpdated = DateTime.UtcNow;
        await context.SaveChangesAsync(cancellationToken);
        return true;
    }

    public async Task<bool> ExistsInDb(string id, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        // A soft-deleted workflow counts as absent.
        return await context.Workflows.AnyAsync(w => w.Id == id && !w.Deleted, cancellationToken);
    }

    /// <summary>
    /// Checks for a JiraRemediation element whose JiraId equals the given id.
    /// </summary>
    public Task<bool> IsJiraIdInUse(string jiraId, CancellationToken cancellationToken = default) =>
        IsRemediationTargetInUse("JiraRemediation", "JiraId", jiraId, cancellationToken);

    public Task<bool> IsTeamsIdInUse(string teamsId, CancellationToken cancellationToken = default) =>
        IsRemediationTargetInUse("TeamsRemediation", "TeamsId", teamsId, cancellationToken);

    /// <summary>
    /// jsonb containment on the Remediations array: an element with this "$type" and this id.
    /// </summary>
    private async Task<bool> IsRemediationTargetInUse(string type, string idField, string id,
        CancellationToken cancellationToken)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        // Each interpolated hole becomes a SQL parameter. The @> operator holds when Remediations
        // contains an element with at least this $type and id. The scalar column is named "Value"
        // because SqlQuery<int> reads that column.
        var count = await context.Database.SqlQuery<int>($"""
            SELECT count(*)::int AS "Value" FROM workflows
            WHERE NOT "Deleted"
              AND "Remediations" @> jsonb_build_array(jsonb_build_object('$type', {type}::text, {idField}::text, {id}::text))
            """).SingleAsync(cancellationToken);
        return count > 0;
    }

    /// <summary>
    /// Deleted workflows are filtered out unless includeDeleted is true.
    /// </summary>
    private static IQueryable<Workflow> Query(CommonDbContext context, bool includeDeleted)
    {
        var query = context.Workflows.AsNoTracking();
        return includeDeleted ? query : query.Where(w => !w.Deleted);
    }
}
