namespace Mddso.Common.Models.VEX;

/// <summary>
/// Query of the repository report endpoints: the reference (branch/tag) to report on; null means the
/// latest scanned one.
/// </summary>
public sealed class GetReportQueryParams
{
    public string? Reference { get; init; }
}
