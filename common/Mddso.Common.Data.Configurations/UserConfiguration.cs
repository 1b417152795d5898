/*
 * Maps users to the users table, keyed by Id.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Mddso.Common.Data.Entities;

namespace Mddso.Common.Data.Configurations;

/// <summary>
/// Table <c>users</c>.
/// </summary>
public sealed class UserConfiguration : IEntityTypeConfiguration<User>
{
    public void Configure(EntityTypeBuilder<User> builder)
    {
        builder.ToTable("users");
        builder.HasKey(e => e.Id);
        // Both indexes only speed lookups. They are not unique, so duplicate user names or emails
        // are not stopped by the database.
        builder.HasIndex(e => e.UserName);
        builder.HasIndex(e => e.Email);
    }
}
