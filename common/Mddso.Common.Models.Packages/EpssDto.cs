namespace Mddso.Common.Models.Packages;

/// <summary>
/// EPSS values as the API returns them.
/// </summary>
public class EpssDto
{
    public double? Score { get; init; }

    public double? Percentile { get; init; }

    public string? Date { get; init; }

    public static EpssDto FromModel(Epss epss) => new()
    {
        Score = epss.Score,
        Percentile = epss.Percentile,
        Date = epss.Date
    };
}
