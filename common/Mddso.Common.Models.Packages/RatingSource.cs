namespace Mddso.Common.Models.Packages;

/// <summary>
/// Who produced a CVE rating.
/// </summary>
public class RatingSource
{
    public string? Name { get; set; }

    public string? Url { get; set; }
}
