/*
 * Maps Jira entries to the jira table, keyed by Id.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Mddso.Common.Data.Entities;

namespace Mddso.Common.Data.Configurations;

/// <summary>
/// Table <c>jira</c>.
/// </summary>
public sealed class JiraConfiguration : IEntityTypeConfiguration<Jira>
{
    public void Configure(EntityTypeBuilder<Jira> builder)
    {
        builder.ToTable("jira");
        builder.HasKey(e => e.Id);
        // Non-unique, so two entries may share a name.
        builder.HasIndex(e => e.Name);
    }
}
