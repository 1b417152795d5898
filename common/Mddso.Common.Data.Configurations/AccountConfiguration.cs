using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Mddso.Common.Data.Entities;

namespace Mddso.Common.Data.Configurations;

/// <summary>
/// Table <c>accounts</c>; StorageIds is a PostgreSQL text[] column.
/// </summary>
public sealed class AccountConfiguration : IEntityTypeConfiguration<Account>
{
    public void Configure(EntityTypeBuilder<Account> builder)
    {
        builder.ToTable("accounts");
        builder.HasKey(e => e.Id);
        builder.HasIndex(e => e.Name);
    }
}
