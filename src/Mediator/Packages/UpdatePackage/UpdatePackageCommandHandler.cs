/*
 * Saves the package from the request by passing it to the repository's CreatePackage call, then
 * reports success, or logs the exception and returns InternalError. No existence check is made
 * here, so how the repository treats a package whose Id it already holds or has never seen decides
 * the outcome.
 */
using MediatR;
using Mddso.Common.Data.Repositories;
using Microsoft.Extensions.Logging;

namespace Jalridex.Mddso.Api.Mediator.Packages.UpdatePackage
{
    /// <summary>
    /// Update package
    /// </summary>
    public class UpdatePackageCommandHandler : IRequestHandler<UpdatePackageCommandRequest, UpdatePackageCommandResponse>
    {
        private readonly IPackageRepository _packagesRepository;

        private readonly ILogger<UpdatePackageCommandHandler> _logger;

        public UpdatePackageCommandHandler(IPackageRepository packagesRepository, ILogger<UpdatePackageCommandHandler> logger)
        {
            _packagesRepository = packagesRepository;
            _logger = logger;
        }

        /// <summary>
        /// Update package
        /// </summary>
        public async Task<UpdatePackageCommandResponse> Handle(UpdatePackageCommandRequest request, CancellationToken cancellationToken)
        {
            // Any exception, cancellation included, is caught below.
            try
            {
                await _packagesRepository.CreatePackage(request.Package, cancellationToken);

                return new UpdatePackageCommandResponse
                {
                    Result = HandlerResponse.ResultType.Success,
                    ResponseMessage = "Package updated successfully"
                };
            }
            catch (Exception ex)
            {
                // Logs the package Id with the error, while the response message stays generic, so
                // exception details reach only the log.
                _logger.LogError(ex, "Error updating package with ID {PackageId}: {ErrorMessage}", request.Package.Id, ex.Message);

                return new UpdatePackageCommandResponse
                {
                    Result = HandlerResponse.ResultType.InternalError,
                    ResponseMessage = "An error occurred while updating the package."
                };
            }
        }
    }
}
