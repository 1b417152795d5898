/*
 * Loads a package by its Uid from IPackageRepository and turns the outcome into a response. A null
 * result maps to NotFound with a warning. A found package maps to Success carrying the package.
 * Any exception, cancellation included, is logged with the Uid and maps to InternalError with a
 * generic message.
 */
using Mddso.Common.Data.Repositories;
using MediatR;

namespace Jalridex.Mddso.Api.Mediator.Packages.GetPackageByUid
{
    public class GetPackageByUidQueryHandler(
        IPackageRepository packageRepository,
        ILogger<GetPackageByUidQueryHandler> logger
    ) : IRequestHandler<GetPackageByUidQueryRequest, GetPackageByUidQueryResponse>
    {
        private IPackageRepository _packageRepository = packageRepository;
        private ILogger<GetPackageByUidQueryHandler> _logger = logger;

        public async Task<GetPackageByUidQueryResponse> Handle(
            GetPackageByUidQueryRequest request,
            CancellationToken cancellationToken)
        {
            try
            {
                var package = await _packageRepository.GetPackageByUid(request.Uid, cancellationToken);
                if (package == null)
                {
                    _logger.LogWarning("Package with UID {PackageUid} not found", request.Uid);
                    return new GetPackageByUidQueryResponse
                    {
                        Result = GetPackageByUidQueryResponse.ResultType.NotFound,
                        ResponseMessage = "Package not found"
                    };
                }

                // Package is set only here and is null in both failure responses.
                return new GetPackageByUidQueryResponse
                {
                    Result = GetPackageByUidQueryResponse.ResultType.Success,
                    Package = package
                };
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving package by UID {PackageUid}", request.Uid);
                return new GetPackageByUidQueryResponse
                {
                    Result = GetPackageByUidQueryResponse.ResultType.InternalError,
                    ResponseMessage = "An error occurred while retrieving the package."
                };
            }
        }
    }
}
