using Mddso.Common.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Mddso.Common.Data.Configurations;

/// <summary>
/// Maps engine results to table "file_scan_results"; the result is a jsonb column.
/// </summary>
public sealed class FileScanResultConfiguration : IEntityTypeConfiguration<FileScanResult>
{
    public void Configure(EntityTypeBuilder<FileScanResult> builder)
    {
        builder.ToTable("file_scan_results");
        builder.HasKey(r => r.Id);
        builder.Property(r => r.Result).HasColumnType("jsonb");
        builder.HasIndex(r => r.FileId);
        builder.HasIndex(r => r.ScanId);
    }
}
