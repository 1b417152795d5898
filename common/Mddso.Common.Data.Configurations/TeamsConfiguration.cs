/*
 * Maps teams to the teams table, keyed by Id.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Mddso.Common.Data.Entities;

namespace Mddso.Common.Data.Configurations;

/// <summary>
/// Table <c>teams</c>.
/// </summary>
public sealed class TeamsConfiguration : IEntityTypeConfiguration<Teams>
{
    public void Configure(EntityTypeBuilder<Teams> builder)
    {
        builder.ToTable("teams");
        builder.HasKey(e => e.Id);
        // The index is not unique, so two teams may share a Name. It only speeds lookups by name.
        builder.HasIndex(e => e.Name);
    }
}
