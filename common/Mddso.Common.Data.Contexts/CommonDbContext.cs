using Microsoft.EntityFrameworkCore;
using Mddso.Common.Data.Entities;
using Mddso.Common.Logging.Models;
using jalridex.mdss.database.common;

namespace Mddso.Common.Data.Contexts;

/// <summary>
/// The product's shared PostgreSQL database. Partial: other files add their own sets; every
/// IEntityTypeConfiguration in this assembly is applied, and table names are snake_case.
/// </summary>
public partial class CommonDbContext : DbContext
{
    public CommonDbContext(DbContextOptions<CommonDbContext> options)
        : base(options)
    {
    }

    /// <summary>
    /// For derived contexts that bring their own options type.
    /// </summary>
    protected CommonDbContext(DbContextOptions options)
        : base(options)
    {
    }

    public DbSet<Setting> Settings => Set<Setting>();

    public DbSet<User> Users => Set<User>();

    public DbSet<AuthToken> AuthTokens => Set<AuthToken>();

    public DbSet<OcmInformation> OcmInformation => Set<OcmInformation>();

    public DbSet<Onboarding> Onboarding => Set<Onboarding>();

    public DbSet<Smtp> Smtp => Set<Smtp>();

    public DbSet<AuditLogEntry> AuditLogs => Set<AuditLogEntry>();

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        base.OnModelCreating(modelBuilder);
        modelBuilder.ApplyConfigurationsFromAssembly(typeof(CommonDbContext).Assembly);
    }

    protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder)
    {
        base.ConfigureConventions(configurationBuilder);
        DbConventions.Apply(configurationBuilder);
    }
}
