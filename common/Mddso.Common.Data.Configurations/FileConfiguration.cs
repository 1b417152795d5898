using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using File = jalridex.mdss.database.common.File;

namespace Mddso.Common.Data.Configurations;

/// <summary>
/// Maps files to table "files"; ScanCompletedTime defaults to '-infinity' until the file's scan completes.
/// </summary>
public sealed class FileConfiguration : IEntityTypeConfiguration<File>
{
    public void Configure(EntityTypeBuilder<File> builder)
    {
        builder.ToTable("files");
        builder.HasKey(f => f.Id);
        builder.Property(f => f.ScanCompletedTime).HasDefaultValueSql("'-infinity'");
        builder.HasIndex(f => new { f.ScanId, f.ProcessingState });
        builder.HasIndex(f => f.ParentId);
    }
}
