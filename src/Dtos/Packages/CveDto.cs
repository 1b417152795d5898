/*
 * Maps two vulnerability shapes, Cve and SbomVulnerability, onto one API record whose identity is
 * its Id alone. Both factories copy the same fields and convert EPSS data and ratings into their
 * own DTOs when present. Both also split the stored fixed-version text into a sequence through
 * ParseFixedVersions. Equals and GetHashCode compare only Id, so two records with the same Id but
 * different severity or source count as equal in sets, dictionaries and Distinct.
 */
using Mddso.Common.Models;
using Mddso.Common.Models.Packages;
using jalridex.mdss.core.infrastructure;

namespace Jalridex.Mddso.Api.Dtos.Packages;

public class CveDto
{
    public required string Id { get; init; }

    public IEnumerable<string> FixedVersions { get; init; }
    public required Severity Severity { get; init; }
    public required string Source { get; init; }
    public IEnumerable<string> Cwes { get; init; }
    public IList<string> Aliases { get; init; }
    public EpssDto Epss { get; init; }
    public IList<CveRatingDto> Ratings { get; init; }

    public static CveDto FromModel(Cve cve)
    {
        return new CveDto
        {
            Id = cve.Id,
            FixedVersions = ParseFixedVersions(cve.FixedVersion),
            Severity = cve.Severity,
            Source = cve.Source,
            Cwes = cve.Cwes,
            Aliases = cve.Aliases,
            Epss = cve.Epss is not null ? EpssDto.FromModel(cve.Epss) : null,
            Ratings = cve.Ratings?.Select(CveRatingDto.FromModel).ToList(),
        };
    }

    public static CveDto FromCve(SbomVulnerability cve)
    {
        return new CveDto
        {
            Id = cve.Id,
            Severity = cve.Severity,
            Source = cve.Source,
            Cwes = cve.Cwes,
            FixedVersions = ParseFixedVersions(cve.FixedVersions),
            Aliases = cve.Aliases,
            Epss = cve.Epss is not null ? EpssDto.FromModel(cve.Epss) : null,
            Ratings = cve.Ratings?.Select(CveRatingDto.FromModel).ToList(),
        };
    }

    public override bool Equals(object obj)
    {
        var cveDto = obj as CveDto;
        return cveDto is not null && Id == cveDto.Id;
    }

    public override int GetHashCode()
    {
        return Id.GetHashCode();
    }

    /// <summary>
    /// Splits only on the exact separator comma-space, so "1.2.3, 2.0.1" gives two entries while
    /// "1.2.3,2.0.1" stays one. Null or empty input gives an empty sequence, never null.
    /// </summary>
    public static IEnumerable<string> ParseFixedVersions(string fixedVersions)
    {
        return string.IsNullOrEmpty(fixedVersions)
            ? []
            : fixedVersions.Split(", ", StringSplitOptions.RemoveEmptyEntries);
    }
}
