/*
 * Maps reset tokens to password_reset_tokens, keyed by Id.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Mddso.Common.Data.Entities;

namespace Mddso.Common.Data.Configurations;

/// <summary>
/// Table <c>password_reset_tokens</c>.
/// </summary>
public sealed class PasswordResetTokenConfiguration : IEntityTypeConfiguration<PasswordResetToken>
{
    public void Configure(EntityTypeBuilder<PasswordResetToken> builder)
    {
        builder.ToTable("password_reset_tokens");
        builder.HasKey(e => e.Id);
        // SecureToken is unique, so a duplicate fails on save. UserId is non-unique, so one user
        // may hold several tokens.
        builder.HasIndex(e => e.SecureToken).IsUnique();
        builder.HasIndex(e => e.UserId);
    }
}
