/*
 * Maps tokens to auth_tokens, keyed by Id.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Mddso.Common.Data.Entities;

namespace Mddso.Common.Data.Configurations;

/// <summary>
/// Table <c>auth_tokens</c>.
/// </summary>
public sealed class AuthTokenConfiguration : IEntityTypeConfiguration<AuthToken>
{
    public void Configure(EntityTypeBuilder<AuthToken> builder)
    {
        builder.ToTable("auth_tokens");
        builder.HasKey(e => e.Id);
        // Both indexes are non-unique. TokenString supports finding a presented token, and UserId
        // supports finding every token of one user.
        builder.HasIndex(e => e.TokenString);
        builder.HasIndex(e => e.UserId);
    }
}
