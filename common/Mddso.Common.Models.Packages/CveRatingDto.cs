/*
 * API form of a CVE rating: FromModel copies the score, severity, method and vector, and flattens
 * the rating source into a name and a URL, which stay null when the rating has no source.
 */
namespace Mddso.Common.Models.Packages;

/// <summary>
/// A CVE rating as the API returns it.
/// </summary>
public class CveRatingDto
{
    public string? SourceName { get; init; }

    public string? SourceUrl { get; init; }

    public double? Score { get; init; }

    public string? Severity { get; init; }

    public string? Method { get; init; }

    public string? Vector { get; init; }

    public static CveRatingDto FromModel(CveRating rating) => new()
    {
        SourceName = rating.Source?.Name,
        SourceUrl = rating.Source?.Url,
        Score = rating.Score,
        Severity = rating.Severity,
        Method = rating.Method,
        Vector = rating.Vector
    };
}
