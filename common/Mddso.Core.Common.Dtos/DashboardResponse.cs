namespace Mddso.Core.Common.Dtos;

/// <summary>
/// Body of GET /Dashboard: the window's summary and its trend series.
/// </summary>
public sealed class DashboardResponse
{
    public required DashboardSummaryDto Summary { get; init; }

    public required DashboardTrendsDto Trends { get; init; }
}
