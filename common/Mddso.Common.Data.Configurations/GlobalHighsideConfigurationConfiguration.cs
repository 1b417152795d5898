/*
 * Maps the global highside settings to global_highside_configuration with Id as key.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Mddso.Common.Data.Entities;

namespace Mddso.Common.Data.Configurations;

/// <summary>
/// Table <c>global_highside_configuration</c> (a single row).
/// </summary>
public sealed class GlobalHighsideConfigurationConfiguration : IEntityTypeConfiguration<GlobalHighsideConfiguration>
{
    public void Configure(EntityTypeBuilder<GlobalHighsideConfiguration> builder)
    {
        builder.ToTable("global_highside_configuration");
        // Only the key is configured; the other columns follow EF Core conventions for names and
        // types.
        builder.HasKey(e => e.Id);
    }
}
