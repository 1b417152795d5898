/*
 * Returns the vulnerability list of a package found by id. The package is read through
 * IPackageRepository. A missing package gives NotFound, and any exception is logged and gives
 * InternalError. On Success the stored Vulnerabilities are returned as Cves.
 */
using Mddso.Common.Data.Repositories;
using MediatR;

namespace Jalridex.Mddso.Api.Mediator.Packages.GetPackageCves
{
    public class GetPackageCvesQueryHandler(
        IPackageRepository packagesRepository,
        ILogger<GetPackageCvesQueryHandler> logger
    ) : IRequestHandler<GetPackageCvesQueryRequest, GetPackageCvesQueryResponse>
    {
        private IPackageRepository _packagesRepository = packagesRepository;
        private ILogger<GetPackageCvesQueryHandler> _logger = logger;

        public async Task<GetPackageCvesQueryResponse> Handle(
            GetPackageCvesQueryRequest request,
            CancellationToken cancellationToken)
        {
            try
            {
                var package = await _packagesRepository.GetPackageById(request.Id, cancellationToken);
                if (package == null)
                {
                    _logger.LogWarning("Package with ID {PackageId} not found", request.Id);
                    return new GetPackageCvesQueryResponse
                    {
                        Result = GetPackageCvesQueryResponse.ResultType.NotFound,
                        ResponseMessage = "Package not found"
                    };
                }

                // A package with null Vulnerabilities yields an empty list, so Cves is non-null on
                // Success. Cves is null on the failure paths.
                return new GetPackageCvesQueryResponse
                {
                    Result = GetPackageCvesQueryResponse.ResultType.Success,
                    Cves = package.Vulnerabilities ?? new()
                };
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving CVEs for package ID {PackageId}", request.Id);
                return new GetPackageCvesQueryResponse
                {
                    Result = GetPackageCvesQueryResponse.ResultType.InternalError,
                    ResponseMessage = "An error occurred while retrieving package CVEs."
                };
            }
        }
    }
}
