/*
 * Maps a licenses model into allowed and blocked sequences of license DTOs.
 */
using Mddso.Common.Models;

namespace Jalridex.Mddso.Api.Dtos.Packages;

public class LicensesDto
{
    public IEnumerable<LicenseInfoDto> Allowed { get; init; }
    public IEnumerable<LicenseInfoDto> Blocked { get; init; }

    public static LicensesDto FromModel(Licenses licenses)
    {
        // Neither Select is materialized, so licenses are converted each time the sequence is
        // enumerated. Null lists stay null.
        return new LicensesDto
        {
            Allowed = licenses.Allowed?.Select(LicenseInfoDto.FromModel),
            Blocked = licenses.Blocked?.Select(LicenseInfoDto.FromModel),
        };
    }
}
