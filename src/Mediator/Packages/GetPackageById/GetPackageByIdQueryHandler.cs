/*
 * Loads a package by id from IPackageRepository and turns the outcome into a response instead of a
 * thrown exception. A null result maps to NotFound with a warning. A found package maps to Success
 * with Package set. Any exception is logged and maps to InternalError.
 */
using Mddso.Common.Data.Repositories;
using MediatR;

namespace Jalridex.Mddso.Api.Mediator.Packages.GetPackageById
{
    public class GetPackageByIdQueryHandler(
        IPackageRepository packagesRepository,
        ILogger<GetPackageByIdQueryHandler> logger
    ) : IRequestHandler<GetPackageByIdQueryRequest, GetPackageByIdQueryResponse>
    {
        private IPackageRepository _packagesRepository = packagesRepository;
        private ILogger<GetPackageByIdQueryHandler> _logger = logger;

        public async Task<GetPackageByIdQueryResponse> Handle(
            GetPackageByIdQueryRequest request,
            CancellationToken cancellationToken)
        {
            // The catch covers every exception, including cancellation, so callers such as the
            // reference-deletion handler always receive a result type to branch on.
            try
            {
                var package = await _packagesRepository.GetPackageById(request.Id, cancellationToken);
                if (package == null)
                {
                    _logger.LogWarning("Package with ID {PackageId} not found", request.Id);
                    return new GetPackageByIdQueryResponse
                    {
                        Result = GetPackageByIdQueryResponse.ResultType.NotFound,
                        ResponseMessage = "Package not found"
                    };
                }

                // Package is only set on this path and stays null in the NotFound and
                // InternalError responses.
                return new GetPackageByIdQueryResponse
                {
                    Result = GetPackageByIdQueryResponse.ResultType.Success,
                    Package = package
                };
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving package by ID {PackageId}", request.Id);
                return new GetPackageByIdQueryResponse
                {
                    Result = GetPackageByIdQueryResponse.ResultType.InternalError,
                    ResponseMessage = "An error occurred while retrieving the package."
                };
            }
        }
    }
}
