using Microsoft.EntityFrameworkCore;
using Mddso.Common.Data.Configurations;
using Mddso.Common.Data.Entities;

namespace Mddso.Common.Data.Contexts;

/// <summary>
/// Reads deployment-wide rows (the settings table) whatever the tenant. It maps only the settings
/// table of the shared database and never creates schema.
/// </summary>
public class CrossTenantCommonDbContext : DbContext
{
    public CrossTenantCommonDbContext(DbContextOptions<CrossTenantCommonDbContext> options)
        : base(options)
    {
    }

    public DbSet<Setting> Settings => Set<Setting>();

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        base.OnModelCreating(modelBuilder);
        modelBuilder.ApplyConfiguration(new SettingConfiguration());
    }

    protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder)
    {
        base.ConfigureConventions(configurationBuilder);
        DbConventions.Apply(configurationBuilder);
    }
}
