/*
 * Maps tracked resources to their table, with a database-generated Id.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Mddso.Common.Data.Entities;

namespace Mddso.Common.Data.Configurations;

/// <summary>
/// Table <c>tracked_resources</c>; a path is tracked once per scan.
/// </summary>
public sealed class TrackedResourceConfiguration : IEntityTypeConfiguration<TrackedResource>
{
    public void Configure(EntityTypeBuilder<TrackedResource> builder)
    {
        builder.ToTable("tracked_resources");
        builder.HasKey(e => e.Id);
        // GENERATED ALWAYS AS IDENTITY: PostgreSQL assigns Id on insert and rejects an explicit
        // value.
        builder.Property(e => e.Id).UseIdentityAlwaysColumn();
        // A Path may repeat across scans, but a second row with the same ScanId and Path fails.
        builder.HasIndex(e => new { e.ScanId, e.Path }).IsUnique();
    }
}
