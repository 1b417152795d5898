using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Mddso.Common.Data.Entities;

namespace Mddso.Common.Data.Configurations;

/// <summary>
/// Table <c>highside_configurations</c>; one configuration per highside storage, looked up by the
/// lowside storage name.
/// </summary>
public sealed class HighsideConfigurationConfiguration : IEntityTypeConfiguration<HighsideConfiguration>
{
    public void Configure(EntityTypeBuilder<HighsideConfiguration> builder)
    {
        builder.ToTable("highside_configurations");
        builder.HasKey(e => e.Id);
        builder.HasIndex(e => e.StorageId).IsUnique();
        builder.HasIndex(e => e.LowsideStorageName);
    }
}
