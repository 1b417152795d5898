/*
 * Maps workflows to the workflows table and stores four settings properties through AsJsonb.
 */
using Mddso.Common.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Mddso.Common.Data.Configurations;

/// <summary>
/// Maps workflows to table "workflows"; remediation settings and filters are jsonb columns.
/// </summary>
public sealed class WorkflowConfiguration : IEntityTypeConfiguration<Workflow>
{
    public void Configure(EntityTypeBuilder<Workflow> builder)
    {
        builder.ToTable("workflows");
        builder.HasKey(w => w.Id);
        // IsRequired makes these three columns NOT NULL, so a workflow saved with any of them null
        // is rejected.
        builder.Property(w => w.Remediations).AsJsonb().IsRequired();
        builder.Property(w => w.BlockedFileDefinition).AsJsonb().IsRequired();
        builder.Property(w => w.FileRemediations).AsJsonb().IsRequired();
        // Not required: a workflow may have no discovery filter, stored as NULL.
        builder.Property(w => w.FileDiscoveryFilterConfiguration).AsJsonb();
        // A plain index for lookups by name; duplicate names are allowed.
        builder.HasIndex(w => w.Name);
    }
}
