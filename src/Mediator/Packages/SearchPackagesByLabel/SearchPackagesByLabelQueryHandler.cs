/*
 * Runs a label search through the package repository and wraps the outcome in a response with a
 * result code and message. The key and the optional value go straight to the repository, which
 * decides how they match. The handler only turns success or any exception into the response shape.
 */
using MediatR;
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Repositories;
using Microsoft.Extensions.Logging;

namespace Jalridex.Mddso.Api.Mediator.Packages.SearchPackagesByLabel
{
    /// <summary>
    /// Search packages by label key and optionally value
    /// </summary>
    public class SearchPackagesByLabelQueryHandler : IRequestHandler<SearchPackagesByLabelQueryRequest, SearchPackagesByLabelQueryResponse>
    {
        private readonly IPackageRepository _packagesRepository;

        private readonly ILogger<SearchPackagesByLabelQueryHandler> _logger;

        public SearchPackagesByLabelQueryHandler(IPackageRepository packagesRepository, ILogger<SearchPackagesByLabelQueryHandler> logger)
        {
            _packagesRepository = packagesRepository;
            _logger = logger;
        }

        /// <summary>
        /// Handle search by label query
        /// </summary>
        public async Task<SearchPackagesByLabelQueryResponse> Handle(SearchPackagesByLabelQueryRequest request, CancellationToken cancellationToken)
        {
            try
            {
                var packages = await _packagesRepository.SearchPackagesByLabel(request.Key, request.Value, cancellationToken);

                return new SearchPackagesByLabelQueryResponse
                {
                    Result = HandlerResponse.ResultType.Success,
                    ResponseMessage = "Search completed successfully.",
                    Packages = packages
                };
            }
            catch (Exception ex)
            {
                // Every exception type is caught here, including OperationCanceledException from a
                // cancelled token, so a cancellation is reported as InternalError instead of being
                // rethrown.
                _logger.LogError(ex, "Error searching packages by label key {Key}: {ErrorMessage}", request.Key, ex.Message);
                // Packages is set to an empty list so callers can enumerate it without a null
                // check, even after a failure.
                return new SearchPackagesByLabelQueryResponse
                {
                    Result = HandlerResponse.ResultType.InternalError,
                    ResponseMessage = "An error occurred while searching packages by label.",
                    Packages = new List<Package>()
                };
            }
        }
    }
}
