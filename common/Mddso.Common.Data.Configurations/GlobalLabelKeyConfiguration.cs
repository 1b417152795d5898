/*
 * Maps label keys to global_label_keys, keyed by Id.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Mddso.Common.Data.Entities;

namespace Mddso.Common.Data.Configurations;

/// <summary>
/// Table <c>global_label_keys</c>.
/// </summary>
public sealed class GlobalLabelKeyConfiguration : IEntityTypeConfiguration<GlobalLabelKey>
{
    public void Configure(EntityTypeBuilder<GlobalLabelKey> builder)
    {
        builder.ToTable("global_label_keys");
        builder.HasKey(e => e.Id);
        // Unique index: saving a second key with an existing name fails in the database.
        builder.HasIndex(e => e.Name).IsUnique();
    }
}
