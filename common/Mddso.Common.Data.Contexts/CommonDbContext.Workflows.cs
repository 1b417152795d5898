/*
 * Exposes the workflow, project and scan schedule tables on the shared context.
 */
using Mddso.Common.Data.Entities;
using Microsoft.EntityFrameworkCore;

namespace Mddso.Common.Data.Contexts;

/// <summary>
/// The workflow, project and scan schedule tables.
/// </summary>
public partial class CommonDbContext
{
    /// <summary>
    /// Configured by WorkflowConfiguration.
    /// </summary>
    public DbSet<Workflow> Workflows => Set<Workflow>();

    public DbSet<Project> Projects => Set<Project>();

    /// <summary>
    /// Holds ProjectWorkflow rows.
    /// </summary>
    public DbSet<ProjectWorkflow> ProjectWorkflows => Set<ProjectWorkflow>();

    /// <summary>
    /// Holds ProjectStorage rows.
    /// </summary>
    public DbSet<ProjectStorage> ProjectStorages => Set<ProjectStorage>();

    public DbSet<ScanSchedule> ScanSchedules => Set<ScanSchedule>();
}
