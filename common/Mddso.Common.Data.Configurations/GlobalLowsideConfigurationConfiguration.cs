/*
 * Maps the global lowside settings to global_lowside_configuration with Id as key.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Mddso.Common.Data.Entities;

namespace Mddso.Common.Data.Configurations;

/// <summary>
/// Table <c>global_lowside_configuration</c> (a single row).
/// </summary>
public sealed class GlobalLowsideConfigurationConfiguration : IEntityTypeConfiguration<GlobalLowsideConfiguration>
{
    public void Configure(EntityTypeBuilder<GlobalLowsideConfiguration> builder)
    {
        builder.ToTable("global_lowside_configuration");
        // Only the key is configured; the other columns follow EF Core conventions for names and
        // types.
        builder.HasKey(e => e.Id);
    }
}
