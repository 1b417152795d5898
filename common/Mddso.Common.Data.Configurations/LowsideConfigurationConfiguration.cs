/*
 * Maps per-storage lowside settings to lowside_configurations, keyed by Id.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Mddso.Common.Data.Entities;

namespace Mddso.Common.Data.Configurations;

/// <summary>
/// Table <c>lowside_configurations</c>; one configuration per storage.
/// </summary>
public sealed class LowsideConfigurationConfiguration : IEntityTypeConfiguration<LowsideConfiguration>
{
    public void Configure(EntityTypeBuilder<LowsideConfiguration> builder)
    {
        builder.ToTable("lowside_configurations");
        builder.HasKey(e => e.Id);
        // Unique index on StorageId: a second configuration for the same storage fails on save.
        builder.HasIndex(e => e.StorageId).IsUnique();
    }
}
