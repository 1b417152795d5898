/*
 * Maps settings to the settings table.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Mddso.Common.Data.Entities;

namespace Mddso.Common.Data.Configurations;

/// <summary>
/// Table <c>settings</c>: one row per unique name.
/// </summary>
public sealed class SettingConfiguration : IEntityTypeConfiguration<Setting>
{
    public void Configure(EntityTypeBuilder<Setting> builder)
    {
        builder.ToTable("settings");
        builder.HasKey(s => s.Id);
        // Name is NOT NULL, so a setting must always carry a name.
        builder.Property(s => s.Name).IsRequired();
        // The unique index makes the database reject a second row with an existing Name.
        builder.HasIndex(s => s.Name).IsUnique();
    }
}
