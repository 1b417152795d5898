/*
 * Maps project-storage links with no surrogate id.
 */
using Mddso.Common.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Mddso.Common.Data.Configurations;

/// <summary>
/// Maps project/storage links to table "project_storages".
/// </summary>
public sealed class ProjectStorageConfiguration : IEntityTypeConfiguration<ProjectStorage>
{
    public void Configure(EntityTypeBuilder<ProjectStorage> builder)
    {
        builder.ToTable("project_storages");
        // The composite key allows each storage to be linked to a project at most once.
        builder.HasKey(ps => new { ps.ProjectId, ps.StorageId });
        // The key leads with ProjectId, so it cannot serve lookups by storage alone; this separate
        // index does.
        builder.HasIndex(ps => ps.StorageId);
    }
}
