namespace Mddso.Common.Models.Packages;

/// <summary>
/// One scoring of a CVE (e.g. CVSSv3 by NVD): score, severity name, method and vector.
/// </summary>
public class CveRating
{
    public RatingSource? Source { get; set; }

    public double? Score { get; set; }

    public string? Severity { get; set; }

    public string? Method { get; set; }

    public string? Vector { get; set; }
}
