/*
 * Maps user API keys to their table and indexes them for lookup by key value and by owner.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Mddso.Common.Data.Entities;

namespace Mddso.Common.Data.Configurations;

/// <summary>
/// Table <c>user_api_keys</c>: one row per key value.
/// </summary>
public sealed class UserApiKeyConfiguration : IEntityTypeConfiguration<UserApiKey>
{
    public void Configure(EntityTypeBuilder<UserApiKey> builder)
    {
        builder.ToTable("user_api_keys");
        builder.HasKey(e => e.Id);
        // The unique index makes two keys with the same Value impossible.
        builder.HasIndex(e => e.Value).IsUnique();
        // Not unique: one user can own many keys.
        builder.HasIndex(e => e.UserId);
    }
}
