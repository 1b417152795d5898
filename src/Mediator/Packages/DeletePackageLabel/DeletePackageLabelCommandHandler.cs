/*
 * Removes one label from a package, but refuses keys the system defines. Handle checks, in order,
 * that the package exists, that it has a label with the key ignoring case, and that
 * SystemLabelKeysHelper does not mark the key as system-defined. Only then does it ask the
 * repository to delete the label. Any exception becomes an InternalError response that names the
 * key.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Mddso.Common.Data.Repositories;
using Mddso.Common.Helpers.Packages;

namespace Jalridex.Mddso.Api.Mediator.Packages.DeletePackageLabel;

/// <summary>
/// Handles the DeletePackageLabelCommandRequest.
/// Deletes a custom label from a package (cannot delete system-defined labels).
/// </summary>
public class DeletePackageLabelCommandHandler(
    IPackageRepository packagesRepository,
    ILogger<DeletePackageLabelCommandHandler> logger)
    : IRequestHandler<DeletePackageLabelCommandRequest, DeletePackageLabelCommandResponse>
{
    private readonly IPackageRepository _packagesRepository = packagesRepository;
    private readonly ILogger<DeletePackageLabelCommandHandler> _logger = logger;

    public async Task<DeletePackageLabelCommandResponse> Handle(DeletePackageLabelCommandRequest request, CancellationToken cancellationToken)
    {
        // The try covers the lookup, the checks and the delete, so a repository failure at any
        // step ends in the catch below.
        try
        {
            // Get package by ID to verify it exists
            var package = await _packagesRepository.GetPackageById(request.PackageId, cancellationToken);
            
            if (package is null)
            {
                return new DeletePackageLabelCommandResponse
                {
                    Result = HandlerResponse.ResultType.NotFound,
                    ResponseMessage = $"Package with ID {request.PackageId} not found."
                };
            }

            // Check if label exists in package
            if (package.Labels is null || !package.Labels.Any(l => l.Key.Equals(request.LabelKey, StringComparison.OrdinalIgnoreCase)))
            {
                // A null Labels list counts as the label being absent.
                return new DeletePackageLabelCommandResponse
                {
                    Result = HandlerResponse.ResultType.NotFound,
                    ResponseMessage = $"Label with key '{request.LabelKey}' not found in package {request.PackageId}."
                };
            }

            // Check if label is a system-defined label
            if (SystemLabelKeysHelper.IsSystemDefinedKey(request.LabelKey))
            {
                // Presence is checked first, so a system-defined key that the package does not
                // have gives NotFound, not this Error.
                return new DeletePackageLabelCommandResponse
                {
                    Result = HandlerResponse.ResultType.Error,
                    ResponseMessage = $"Cannot delete system-defined label key '{request.LabelKey}'."
                };
            }

            // Delete the label
            await _packagesRepository.DeletePackageLabel(request.PackageId, request.LabelKey, cancellationToken);

            // Success follows once DeletePackageLabel returns; the key it received is the
            // request's own spelling, which may differ in case from the stored key matched above.
            return new DeletePackageLabelCommandResponse
            {
                Result = HandlerResponse.ResultType.Success,
                ResponseMessage = "Label deleted successfully."
            };
        }
        catch (Exception ex)
        {
            // The exception message goes to the log, while the response message repeats only the
            // requested key.
            _logger.LogError(ex, "Error deleting label '{LabelKey}' from package with ID {PackageId}: {ErrorMessage}", 
                request.LabelKey, request.PackageId, ex.Message);
            
            return new DeletePackageLabelCommandResponse
            {
                Result = HandlerResponse.ResultType.InternalError,
                ResponseMessage = $"An error occurred while deleting the label '{request.LabelKey}'."
            };
        }
    }
}
