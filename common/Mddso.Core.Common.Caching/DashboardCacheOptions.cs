namespace Mddso.Core.Common.Caching;

/// <summary>
/// How long computed dashboard entries and leaderboards are kept in memory.
/// </summary>
public sealed class DashboardCacheOptions
{
    public TimeSpan EntryLifetime { get; set; } = TimeSpan.FromSeconds(60);
}
