/*
 * Maps scan rows to scans, keyed by Id.
 */
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Projections;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Mddso.Common.Data.Configurations;

/// <summary>
/// Maps scans to table "scans"; extension properties are a JSON column, statistics share the scan's id.
/// </summary>
public sealed class ScanConfiguration : IEntityTypeConfiguration<ScanCompositeProjectionSql>
{
    public void Configure(EntityTypeBuilder<ScanCompositeProjectionSql> builder)
    {
        builder.ToTable("scans");
        builder.HasKey(s => s.Id);
        // Stored as timestamp with time zone, so the database holds an absolute instant.
        builder.Property(s => s.StartTime).HasColumnType("timestamp with time zone");
        // The extension properties live inside the scan row as one JSON column, not in a separate
        // table.
        builder.ComplexProperty(s => s.AdditionalProperties, b => b.ToJson("AdditionalProperties"));
        // One-to-one link: the statistics row's own Id is the foreign key to the scan, and
        // deleting a scan deletes its statistics.
        builder.HasOne(s => s.ScanStatistics)
            .WithOne()
            .HasForeignKey<ScanStatistics>(st => st.Id)
            .OnDelete(DeleteBehavior.Cascade);
        builder.HasIndex(s => s.StorageId);
        // The composite index serves filters by type, or by type and state together.
        builder.HasIndex(s => new { s.ScanType, s.ScanningState });
    }
}
