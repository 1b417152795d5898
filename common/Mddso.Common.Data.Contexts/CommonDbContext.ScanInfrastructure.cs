using Mddso.Common.Data.Entities;
using Microsoft.EntityFrameworkCore;

namespace Mddso.Common.Data.Contexts;

/// <summary>
/// The scan infrastructure tables (scan pools, their instances and scan configurations), written
/// by the workflow manager.
/// </summary>
public partial class CommonDbContext
{
    public DbSet<ScanPool> ScanPools => Set<ScanPool>();

    public DbSet<ScanInstance> ScanInstances => Set<ScanInstance>();

    public DbSet<ScanConfigurationEntry> ScanConfigurations => Set<ScanConfigurationEntry>();
}
