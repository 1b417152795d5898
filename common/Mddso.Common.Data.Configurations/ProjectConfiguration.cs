using Mddso.Common.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Mddso.Common.Data.Configurations;

/// <summary>
/// Maps projects to table "projects" with their workflow and storage links, deleted with the project.
/// </summary>
public sealed class ProjectConfiguration : IEntityTypeConfiguration<Project>
{
    public void Configure(EntityTypeBuilder<Project> builder)
    {
        builder.ToTable("projects");
        builder.HasKey(p => p.Id);
        builder.HasMany(p => p.ProjectWorkflows).WithOne().HasForeignKey(pw => pw.ProjectId).OnDelete(DeleteBehavior.Cascade);
        builder.HasMany(p => p.ProjectStorages).WithOne().HasForeignKey(ps => ps.ProjectId).OnDelete(DeleteBehavior.Cascade);
    }
}
