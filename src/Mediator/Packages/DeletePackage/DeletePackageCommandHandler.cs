/*
 * Deletes a package by ID through the repository. It returns Success whenever DeletePackageById
 * completes and InternalError with a fixed message when it throws.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Mddso.Common.Data.Repositories;

namespace Jalridex.Mddso.Api.Mediator.Packages.DeletePackage;

/// <summary>
/// Handles the DeletePackageCommandRequest.
/// </summary>
public class DeletePackageCommandHandler(
    IPackageRepository packagesRepository,
    ILogger<DeletePackageCommandHandler> logger)
    : IRequestHandler<DeletePackageCommandRequest, DeletePackageCommandResponse>
{
    private readonly IPackageRepository _packagesRepository = packagesRepository;
    private readonly ILogger<DeletePackageCommandHandler> _logger = logger;

    public async Task<DeletePackageCommandResponse> Handle(DeletePackageCommandRequest request, CancellationToken cancellationToken)
    {
        try
        {
            // No existence check is made here, so whether an unknown ID gives Success or an
            // exception depends on DeletePackageById.
            await _packagesRepository.DeletePackageById(request.PackageId, cancellationToken);

            return new DeletePackageCommandResponse
            {
                Result = HandlerResponse.ResultType.Success,
                ResponseMessage = "Package deleted successfully"
            };
        }
        catch (Exception ex)
        {
            // Cancellation gets no separate handling: an OperationCanceledException is also caught
            // here and logged as an error with the package ID before the InternalError response.
            _logger.LogError(ex, "Error deleting package with ID {PackageId}", request.PackageId);
            return new DeletePackageCommandResponse
            {
                Result = HandlerResponse.ResultType.InternalError,
                ResponseMessage = "An error occurred while deleting the package."
            };
        }
    }
}
