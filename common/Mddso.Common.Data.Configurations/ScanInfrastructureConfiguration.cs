/*
 * Holds three mappings for scan pools, the instances in them and their scan configurations.
 * Instances and configurations each point at a pool through ScanPoolId, and each has an index on
 * it so a pool's members can be listed.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Mddso.Common.Data.Entities;

namespace Mddso.Common.Data.Configurations;

/// <summary>
/// Table <c>scan_pools</c>.
/// </summary>
public sealed class ScanPoolConfiguration : IEntityTypeConfiguration<ScanPool>
{
    public void Configure(EntityTypeBuilder<ScanPool> builder)
    {
        builder.ToTable("scan_pools");
        builder.HasKey(e => e.Id);
        // Non-unique, so two pools may share a name.
        builder.HasIndex(e => e.Name);
    }
}

/// <summary>
/// Table <c>scan_instances</c>; Timeout is a PostgreSQL interval.
/// </summary>
public sealed class ScanInstanceConfiguration : IEntityTypeConfiguration<ScanInstance>
{
    public void Configure(EntityTypeBuilder<ScanInstance> builder)
    {
        builder.ToTable("scan_instances");
        builder.HasKey(e => e.Id);
        // Non-unique index that supports listing all instances of one pool.
        builder.HasIndex(e => e.ScanPoolId);
    }
}

/// <summary>
/// Table <c>scan_configurations</c>; Rules is a PostgreSQL text[] column.
/// </summary>
public sealed class ScanConfigurationEntryConfiguration : IEntityTypeConfiguration<ScanConfigurationEntry>
{
    public void Configure(EntityTypeBuilder<ScanConfigurationEntry> builder)
    {
        builder.ToTable("scan_configurations");
        builder.HasKey(e => e.Id);
        // Non-unique index that supports listing all configurations of one pool.
        builder.HasIndex(e => e.ScanPoolId);
    }
}
