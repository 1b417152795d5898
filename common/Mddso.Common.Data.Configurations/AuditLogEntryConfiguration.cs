/*
 * Maps audit entries to audit_logs, keyed by Id.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Mddso.Common.Logging.Models;

namespace Mddso.Common.Data.Configurations;

/// <summary>
/// Table <c>audit_logs</c>, indexed by time for newest-first paging.
/// </summary>
public sealed class AuditLogEntryConfiguration : IEntityTypeConfiguration<AuditLogEntry>
{
    public void Configure(EntityTypeBuilder<AuditLogEntry> builder)
    {
        builder.ToTable("audit_logs");
        builder.HasKey(e => e.Id);
        // Non-unique index, so queries that sort or filter by time can use it and many entries may
        // share a timestamp.
        builder.HasIndex(e => e.Timestamp);
    }
}
