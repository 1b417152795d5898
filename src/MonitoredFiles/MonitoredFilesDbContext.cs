/*
 * Maps monitored files and their scan-run history onto two Postgres tables with EF Core.
 * OnModelCreating sets each table's name, key, required columns and composite index, and stores a
 * run's new CVE ids as jsonb. The feature registers this context through a DbContext factory
 * configured with Npgsql.
 */
using Microsoft.EntityFrameworkCore;

namespace Jalridex.Mddso.Api.MonitoredFiles;

/// <summary>
/// EF context for the monitored-files feature: the monitored files and the history of their scan runs,
/// stored in Postgres tables prefixed with <c>mddso_</c>.
/// </summary>
public class MonitoredFilesDbContext : DbContext
{
    /// <summary>
    /// Options come from the registered factory, which supplies the Npgsql provider and the
    /// POSTGRESQL_URL connection string.
    /// </summary>
    public MonitoredFilesDbContext(DbContextOptions<MonitoredFilesDbContext> options)
        : base(options)
    {
    }

    public DbSet<MonitoredFile> MonitoredFiles => Set<MonitoredFile>();
    public DbSet<MonitoredFileRun> MonitoredFileRuns => Set<MonitoredFileRun>();

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<MonitoredFile>(entity =>
        {
            entity.ToTable("mddso_monitored_files");
            entity.HasKey(x => x.Id);

            // IsRequired makes these columns NOT NULL, so saving a null value for any of them
            // fails.
            entity.Property(x => x.OriginalFileName).IsRequired();
            entity.Property(x => x.Sha256).IsRequired();
            entity.Property(x => x.StorageRef).IsRequired();
            entity.Property(x => x.WorkflowId).IsRequired();
            entity.Property(x => x.Enabled).IsRequired();
            entity.Property(x => x.RescanIntervalMinutes).IsRequired();
            entity.Property(x => x.CreatedAt).IsRequired();
            entity.Property(x => x.LastUpdated).IsRequired();

            // Supports the scheduler's "enabled AND next_run_at <= now" poll.
            entity.HasIndex(x => new { x.Enabled, x.NextRunAt });
        });

        modelBuilder.Entity<MonitoredFileRun>(entity =>
        {
            entity.ToTable("mddso_monitored_file_runs");
            entity.HasKey(x => x.Id);

            entity.Property(x => x.MonitoredFileId).IsRequired();
            entity.Property(x => x.ScanId).IsRequired();
            // Not required, so the jsonb column may be null.
            entity.Property(x => x.NewCveIds).HasColumnType("jsonb");
            entity.Property(x => x.RunAt).IsRequired();

            // Ordering by file then run time suits queries over one file's runs sorted or ranged
            // by time.
            entity.HasIndex(x => new { x.MonitoredFileId, x.RunAt });
        });
    }
}
