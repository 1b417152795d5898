/*
 * Writes a workflow's new name into the JSON extension properties of the scan schedules that use
 * it. Candidates are found by a SQL substring match on the raw JSON. Each one is then parsed and
 * kept only if its WorkflowId equals the id exactly, and the edited rows are saved together.
 * Database failures are logged and reported as false.
 */
using System.Data.Common;
using System.Text.Json;
using System.Text.Json.Nodes;
using static Mddso.Common.Data.Composites.ScanScheduleCompositeBase;
using Mddso.Common.Data.Contexts;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace Mddso.Common.Data.Repositories.Mdss;

/// <inheritdoc cref="IScanScheduleRepository" />
public sealed class ScanScheduleRepository(
    IDbContextFactory<CommonDbContext> contextFactory,
    ILogger<ScanScheduleRepository> logger) : IScanScheduleRepository
{
    public async Task<bool> UpdateWorkflowScheduleNames(string workflowId, string workflowName,
        CancellationToken cancellationToken = default)
    {
        try
        {
            await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
            // Narrowed in SQL by a text match, then checked exactly on the parsed properties.
            var candidates = await context.ScanSchedules
                .Where(s => s.AdditionalProperties != null && s.AdditionalProperties.Contains(workflowId))
                .ToListAsync(cancellationToken);

            foreach (var schedule in candidates)
            {
                // Edited as a JSON object so fields this library does not model are kept.
                JsonObject? props;
                try
                {
                    props = JsonNode.Parse(schedule.AdditionalProperties!) as JsonObject;
                }
                catch (JsonException)
                {
                    // A schedule whose properties are not valid JSON is left unchanged instead of
                    // failing the whole rename.
                    continue;
                }

                var scheduleWorkflowId = props?[nameof(ScanScheduleExtProps.WorkflowId)] as JsonValue;
                // The substring match also returns ids that merely contain workflowId, the id
                // found in another field, or a non-string value. All of these are skipped.
                if (props is null || scheduleWorkflowId is null
                    || !scheduleWorkflowId.TryGetValue<string>(out var id) || id != workflowId)
                {
                    continue;
                }

                props[nameof(ScanScheduleExtProps.WorkflowName)] = workflowName;
                schedule.AdditionalProperties = props.ToJsonString();
            }

            // Saves once, after all edits. When nothing was edited, nothing is written and the
            // result is still true.
            await context.SaveChangesAsync(cancellationToken);
            return true;
        }
        catch (Exception e) when (e is DbException or DbUpdateException)
        {
            logger.LogError(e, "Failed to rename the schedules of workflow {WorkflowId}", workflowId);
            return false;
        }
    }
}
