/*
 * Returns the labels of a package in two repository calls. GetPackageById first checks that the
 * package exists, and only then does GetPackageLabels read the labels for the same id. Unlike the
 * sibling lookups, a missing package is not logged. Both failure responses set Labels to an empty
 * list rather than leaving it null.
 */
using Mddso.Common.Data.Repositories;
using MediatR;

namespace Jalridex.Mddso.Api.Mediator.Packages.GetPackageLabels
{
    public class GetPackageLabelsQueryHandler(
        IPackageRepository packagesRepository,
        ILogger<GetPackageLabelsQueryHandler> logger
    ) : IRequestHandler<GetPackageLabelsQueryRequest, GetPackageLabelsQueryResponse>
    {
        private IPackageRepository _packagesRepository = packagesRepository;
        private ILogger<GetPackageLabelsQueryHandler> _logger = logger;

        public async Task<GetPackageLabelsQueryResponse> Handle(
            GetPackageLabelsQueryRequest request,
            CancellationToken cancellationToken)
        {
            try
            {
                // The existence check gives a distinct NotFound, since the labels call alone could
                // not tell "no labels" from "no package".
                var package = await _packagesRepository.GetPackageById(request.PackageId, cancellationToken);
                if (package == null)
                {
                    return new GetPackageLabelsQueryResponse
                    {
                        Result = GetPackageLabelsQueryResponse.ResultType.NotFound,
                        ResponseMessage = $"Package with ID {request.PackageId} not found.",
                        Labels = new()
                    };
                }

                var labels = await _packagesRepository.GetPackageLabels(request.PackageId, cancellationToken);

                return new GetPackageLabelsQueryResponse
                {
                    Result = GetPackageLabelsQueryResponse.ResultType.Success,
                    ResponseMessage = "Labels retrieved successfully.",
                    Labels = labels
                };
            }
            catch (Exception ex)
            {
                // The exception and its message are logged, but the response carries only a
                // generic message.
                _logger.LogError(ex, "Error retrieving labels for package with ID {PackageId}: {ErrorMessage}", request.PackageId, ex.Message);
                return new GetPackageLabelsQueryResponse
                {
                    Result = GetPackageLabelsQueryResponse.ResultType.InternalError,
                    ResponseMessage = $"An error occurred while retrieving the labels.",
                    Labels = new()
                };
            }
        }
    }
}
