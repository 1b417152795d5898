/*
 * Maps external loggers to external_loggers, keyed by Id.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Mddso.Common.Data.Entities;

namespace Mddso.Common.Data.Configurations;

/// <summary>
/// Table <c>external_loggers</c>, listed per tenant.
/// </summary>
public sealed class ExternalLoggerConfiguration : IEntityTypeConfiguration<ExternalLogger>
{
    public void Configure(EntityTypeBuilder<ExternalLogger> builder)
    {
        builder.ToTable("external_loggers");
        builder.HasKey(e => e.Id);
        // Stored as PostgreSQL jsonb, so the database keeps the settings as structured JSON rather
        // than plain text.
        builder.Property(e => e.ConnectionSettings).HasColumnType("jsonb");
        // Non-unique index, since one tenant can have several loggers.
        builder.HasIndex(e => e.TenantId);
    }
}
