/*
 * Maps the Smtp entity to the smtp table, keyed by Id.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Mddso.Common.Data.Entities;

namespace Mddso.Common.Data.Configurations;

/// <summary>
/// Table <c>smtp</c>.
/// </summary>
public sealed class SmtpConfiguration : IEntityTypeConfiguration<Smtp>
{
    public void Configure(EntityTypeBuilder<Smtp> builder)
    {
        builder.ToTable("smtp");
        // No other index or constraint is set, so the table may hold several rows.
        builder.HasKey(e => e.Id);
    }
}
