/*
 * Uses the transmission id itself as the primary key, so each transmission has at most one status
 * row and a second insert for the same id fails.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Mddso.Common.Data.Entities;

namespace Mddso.Common.Data.Configurations;

/// <summary>
/// Table <c>cross_domain_transfer_statuses</c>, keyed by transmission id.
/// </summary>
public sealed class CrossDomainTransferStatusConfiguration : IEntityTypeConfiguration<CrossDomainTransferStatus>
{
    public void Configure(EntityTypeBuilder<CrossDomainTransferStatus> builder)
    {
        builder.ToTable("cross_domain_transfer_statuses");
        builder.HasKey(e => e.TransmissionId);
        // Non-unique index that supports ordering or filtering statuses by their last update time.
        builder.HasIndex(e => e.UpdatedAt);
    }
}
