/*
 * Exposes the scan, file, result and package tables on the shared context.
 */
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Projections;
using Microsoft.EntityFrameworkCore;
using File = jalridex.mdss.database.common.File;

namespace Mddso.Common.Data.Contexts;

/// <summary>
/// The scan, file and package tables.
/// </summary>
public partial class CommonDbContext
{
    /// <summary>
    /// Queries scans through the ScanCompositeProjectionSql type.
    /// </summary>
    public DbSet<ScanCompositeProjectionSql> Scans => Set<ScanCompositeProjectionSql>();

    /// <summary>
    /// Configured by ScanStatisticsConfiguration, so saves are checked against RowVersion.
    /// </summary>
    public DbSet<ScanStatistics> ScanStatistics => Set<ScanStatistics>();

    /// <summary>
    /// File is the alias for the database library's File type, not System.IO.File.
    /// </summary>
    public DbSet<File> Files => Set<File>();

    /// <summary>
    /// Remediation actions per file.
    /// </summary>
    public DbSet<FileRemediationAction> ObjectRemediationActions => Set<FileRemediationAction>();

    public DbSet<Package> Packages => Set<Package>();

    public DbSet<FileScanResult> FileScanResults => Set<FileScanResult>();
}
