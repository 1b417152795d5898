/*
 * Tells Entity Framework how to store scan statistics rows. Plain columns are mapped directly, the
 * two licence collections are held as JSON columns, and RiskBreakdown is turned into jsonb text
 * and back through System.Text.Json. A custom comparer lets change tracking spot edits made inside
 * the object.
 */
using System.Text.Json;
using Mddso.Common.Data.Entities;
using Mddso.Common.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Mddso.Common.Data.Configurations;

/// <summary>
/// Maps scan statistics to table "scan_statistics"; licence lists are JSON, RowVersion is PostgreSQL's xmin.
/// </summary>
public sealed class ScanStatisticsConfiguration : IEntityTypeConfiguration<ScanStatistics>
{
    public void Configure(EntityTypeBuilder<ScanStatistics> builder)
    {
        builder.ToTable("scan_statistics");
        builder.HasKey(s => s.Id);
        // Marks RowVersion as a concurrency token that the database sets. A save whose row changed
        // after it was read fails with DbUpdateConcurrencyException rather than overwriting.
        builder.Property(s => s.RowVersion).IsRowVersion();
        // Each list is stored as one JSON document in its own column, named after the property,
        // and not in a child table.
        builder.ComplexCollection(s => s.AllowedLicenses, b => b.ToJson("AllowedLicenses"));
        builder.ComplexCollection(s => s.BlockedLicenses, b => b.ToJson("BlockedLicenses"));
        // Null maps to SQL NULL both ways. The comparer compares and hashes by serialized JSON and
        // snapshots by a serialize/deserialize round trip, so a change inside the same
        // RiskBreakdown instance is still saved.
        builder.Property(s => s.RiskBreakdown)
            .HasColumnType("jsonb")
            .HasConversion(
                v => v == null ? null : JsonSerializer.Serialize(v, (JsonSerializerOptions?) null),
                v => v == null ? null : JsonSerializer.Deserialize<RiskBreakdown>(v, (JsonSerializerOptions?) null),
                new ValueComparer<RiskBreakdown?>(
                    (a, b) => JsonSerializer.Serialize(a, (JsonSerializerOptions?) null) == JsonSerializer.Serialize(b, (JsonSerializerOptions?) null),
                    v => JsonSerializer.Serialize(v, (JsonSerializerOptions?) null).GetHashCode(),
                    v => v == null ? null : JsonSerializer.Deserialize<RiskBreakdown>(JsonSerializer.Serialize(v, (JsonSerializerOptions?) null), (JsonSerializerOptions?) null)));
    }
}
