/*
 * Copies a license model's id, URL and category into an API record, and converts its usage
 * restriction when one is present.
 */
using Mddso.Common.Models;

namespace Jalridex.Mddso.Api.Dtos.Packages;

public class LicenseInfoDto
{
    public required string Id { get; init; }
    public string Url { get; init; }
    public string Category { get; init; }
    public UsageRestrictionDto UsageRestriction { get; init; }

    public static LicenseInfoDto FromModel(LicenseInfo licenseInfo)
    {
        // A missing usage restriction stays null instead of becoming an empty restriction object.
        return new LicenseInfoDto
        {
            Id = licenseInfo.Id,
            Url = licenseInfo.Url,
            Category = licenseInfo.Category,
            UsageRestriction = licenseInfo.UsageRestriction is not null
                ? UsageRestrictionDto.FromModel(licenseInfo.UsageRestriction)
                : null,
        };
    }
}
