/*
 * Maps cross-domain log rows to cross_domain_logs, keyed by Id.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Mddso.Common.Data.Entities;

namespace Mddso.Common.Data.Configurations;

/// <summary>
/// Table <c>cross_domain_logs</c>.
/// </summary>
public sealed class CrossDomainLogConfiguration : IEntityTypeConfiguration<CrossDomainLog>
{
    public void Configure(EntityTypeBuilder<CrossDomainLog> builder)
    {
        builder.ToTable("cross_domain_logs");
        builder.HasKey(e => e.Id);
        // Both indexes are non-unique, so many log rows may share a timestamp or belong to the
        // same transmission.
        builder.HasIndex(e => e.Timestamp);
        builder.HasIndex(e => e.TransmissionId);
    }
}
