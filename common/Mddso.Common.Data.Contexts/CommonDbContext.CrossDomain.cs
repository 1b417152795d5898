/*
 * Exposes the cross-domain tables as sets on the shared context. Each property returns the
 * context's set for its entity type.
 */
using Mddso.Common.Data.Entities;
using Mddso.Common.Models.HighSide;
using Microsoft.EntityFrameworkCore;

namespace Mddso.Common.Data.Contexts;

/// <summary>
/// The cross-domain tables (lowside/highside configurations, notifications, transfer statuses) and
/// the tracked staging leftovers.
/// </summary>
public partial class CommonDbContext
{
    public DbSet<LowsideConfiguration> LowsideConfigurations => Set<LowsideConfiguration>();

    /// <summary>
    /// The entity defaults its Id to SingletonId, so callers work with one row.
    /// </summary>
    public DbSet<GlobalLowsideConfiguration> GlobalLowsideConfigurations => Set<GlobalLowsideConfiguration>();

    public DbSet<HighsideConfiguration> HighsideConfigurations => Set<HighsideConfiguration>();

    /// <summary>
    /// The entity defaults its Id to SingletonId, so callers work with one row.
    /// </summary>
    public DbSet<GlobalHighsideConfiguration> GlobalHighsideConfigurations => Set<GlobalHighsideConfiguration>();

    /// <summary>
    /// Notifications about cross-domain transfers.
    /// </summary>
    public DbSet<CrossDomainNotification> CrossDomainNotifications => Set<CrossDomainNotification>();

    /// <summary>
    /// Live progress per transmission: the current step, chunk counts and clone bytes.
    /// </summary>
    public DbSet<CrossDomainTransferStatus> CrossDomainTransferStatuses => Set<CrossDomainTransferStatus>();

    /// <summary>
    /// Rows here are configured by TrackedResourceConfiguration, which gives them an identity Id
    /// and a unique ScanId and Path pair.
    /// </summary>
    public DbSet<TrackedResource> TrackedResources => Set<TrackedResource>();
}
