/*
 * Maps project-workflow links with no surrogate id.
 */
using Mddso.Common.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Mddso.Common.Data.Configurations;

/// <summary>
/// Maps project/workflow links to table "project_workflows".
/// </summary>
public sealed class ProjectWorkflowConfiguration : IEntityTypeConfiguration<ProjectWorkflow>
{
    public void Configure(EntityTypeBuilder<ProjectWorkflow> builder)
    {
        builder.ToTable("project_workflows");
        // The composite key allows each workflow to be linked to a project at most once.
        builder.HasKey(pw => new { pw.ProjectId, pw.WorkflowId });
        // The key leads with ProjectId, so finding the projects of one workflow needs this
        // separate index.
        builder.HasIndex(pw => pw.WorkflowId);
    }
}
