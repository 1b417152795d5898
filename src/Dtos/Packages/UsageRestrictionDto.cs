/*
 * Mirrors a license usage restriction's permissions, conditions and limitations for the API.
 */
using Mddso.Common.Models;

namespace Jalridex.Mddso.Api.Dtos.Packages;

public class UsageRestrictionDto
{
    public IEnumerable<string> Permissions { get; init; }
    public IEnumerable<string> Conditions { get; init; }
    public IEnumerable<string> Limitations { get; init; }

    public static UsageRestrictionDto FromModel(UsageRestriction usageRestriction)
    {
        // All three sequences are assigned directly, without null checks or conversion, so a null
        // in the model stays null here.
        return new UsageRestrictionDto
        {
            Permissions = usageRestriction.Permissions,
            Conditions = usageRestriction.Conditions,
            Limitations = usageRestriction.Limitations,
        };
    }
}
