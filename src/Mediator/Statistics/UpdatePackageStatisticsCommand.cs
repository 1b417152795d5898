/*
 * Carries one scan's package counts and its allowed and blocked license lists as a mediator
 * request answered by an UpdatePackageStatisticsResponse.
 */
using Mddso.Common.Models;

namespace Jalridex.Mddso.Api.Mediator.Statistics;

public class UpdatePackageStatisticsCommand : IRequest<UpdatePackageStatisticsResponse>
{
    public required string ScanId { get; init; }
    public required int TotalPackages { get; init; }
    public required int PackagesWithVulnerabilities { get; init; }
    public required List<LicenseInfo> AllowedLicenses { get; init; }
    public required List<LicenseInfo> BlockedLicenses { get; init; }
}
