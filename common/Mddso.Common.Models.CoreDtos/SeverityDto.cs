namespace Mddso.Common.Models.CoreDtos;

/// <summary>
/// Highest vulnerability severity of an SBOM step, as the API returns it.
/// </summary>
public enum SeverityDto
{
    Unknown = 0,
    Low = 1,
    Medium = 2,
    High = 3,
    Critical = 4,
}
