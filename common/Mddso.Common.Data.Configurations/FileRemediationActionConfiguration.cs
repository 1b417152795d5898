/*
 * The table name differs from the class name, so raw SQL must use object_remediation_actions.
 */
using Mddso.Common.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Mddso.Common.Data.Configurations;

/// <summary>
/// Maps remediation actions to table "object_remediation_actions".
/// </summary>
public sealed class FileRemediationActionConfiguration : IEntityTypeConfiguration<FileRemediationAction>
{
    public void Configure(EntityTypeBuilder<FileRemediationAction> builder)
    {
        builder.ToTable("object_remediation_actions");
        builder.HasKey(a => a.Id);
        // Composite index leading with FileId; it serves lookups by file alone and by file plus
        // scan-completion time.
        builder.HasIndex(a => new { a.FileId, a.FileScanCompletedTime });
    }
}
