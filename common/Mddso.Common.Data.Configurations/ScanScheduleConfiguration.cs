using Mddso.Common.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Mddso.Common.Data.Configurations;

/// <summary>
/// Maps scan schedules to table "scan_schedules"; AdditionalProperties is kept as text, as written.
/// </summary>
public sealed class ScanScheduleConfiguration : IEntityTypeConfiguration<ScanSchedule>
{
    public void Configure(EntityTypeBuilder<ScanSchedule> builder)
    {
        builder.ToTable("scan_schedules");
        builder.HasKey(s => s.Id);
        builder.HasIndex(s => s.StorageId);
    }
}
