using Mddso.Common.Data.Entities;
using Microsoft.EntityFrameworkCore;

namespace Mddso.Common.Data.Contexts;

/// <summary>
/// Tables kept by the gateway's sibling services (user management's API keys and reset tokens, the
/// logging service's external loggers, the storage service's storages),
/// shared here so the stand-in services can store them in the same database.
/// </summary>
public partial class CommonDbContext
{
    public DbSet<UserApiKey> UserApiKeys => Set<UserApiKey>();

    public DbSet<PasswordResetToken> PasswordResetTokens => Set<PasswordResetToken>();

    public DbSet<ExternalLogger> ExternalLoggers => Set<ExternalLogger>();

    public DbSet<Storage> Storages => Set<Storage>();
}
