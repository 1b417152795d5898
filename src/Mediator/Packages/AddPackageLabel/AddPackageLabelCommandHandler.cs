/*
 * Adds one label to a stored package after three checks: the package exists, it has no label with
 * the same key, and the value fits the type of a global label key with that name, if one is
 * defined. A failed check returns a NotFound or Error response. Only after all checks pass does
 * the repository add the label, and the response echoes it. Exceptions become responses instead of
 * propagating.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Mddso.Common.Data.Repositories;
using Mddso.Common.Validators;

namespace Jalridex.Mddso.Api.Mediator.Packages.AddPackageLabel;

/// <summary>
/// Handles the AddPackageLabelCommandRequest.
/// </summary>
public class AddPackageLabelCommandHandler(
    IPackageRepository packageRepository,
    IGlobalLabelKeysRepository globalLabelKeysRepository,
    ILogger<AddPackageLabelCommandHandler> logger)
    : IRequestHandler<AddPackageLabelCommandRequest, AddPackageLabelCommandResponse>
{
    private readonly IPackageRepository _packageRepository = packageRepository;
    private readonly IGlobalLabelKeysRepository _globalLabelKeysRepository = globalLabelKeysRepository;
    private readonly ILogger<AddPackageLabelCommandHandler> _logger = logger;

    public async Task<AddPackageLabelCommandResponse> Handle(
        AddPackageLabelCommandRequest request,
        CancellationToken cancellationToken)
    {
        try
        {
            // Verify package exists
            var package = await _packageRepository.GetPackageById(request.PackageId, cancellationToken);
            if (package is null)
            {
                return new AddPackageLabelCommandResponse
                {
                    Result = HandlerResponse.ResultType.NotFound,
                    ResponseMessage = $"Package with ID {request.PackageId} not found."
                };
            }

            // Check if label key already exists in package
            if (package.Labels != null && package.Labels.Any(l => l.Key.Equals(request.Label.Key, StringComparison.OrdinalIgnoreCase)))
            {
                // Keys are compared ignoring case, so a request for 'env' is refused when the
                // package already has 'Env'; a package whose Labels is null passes this check.
                return new AddPackageLabelCommandResponse
                {
                    Result = HandlerResponse.ResultType.Error,
                    ResponseMessage = $"Package already has a label with key '{request.Label.Key}'."
                };
            }

            // Get global label key to determine value type
            var globalLabelKey = await _globalLabelKeysRepository.GetGlobalLabelKeyByName(
                request.Label.Key, 
                cancellationToken);

            // If global label key exists, set the value type from there
            if (globalLabelKey != null)
            {
                // The type from the global key overwrites whatever the caller sent; because this
                // changes the request's own Label object, the response below returns the
                // overwritten type.
                request.Label.ValueType = globalLabelKey.ValueType;

                // Validate the value against the value type
                var (isValid, validationError) = LabelValueValidator.ValidateValueByType(
                    request.Label.Value, 
                    globalLabelKey);
                
                // Validation runs only for keys that have a global definition; a key without one
                // skips it and is stored with the value type the request carried.
                if (!isValid)
                {
                    return new AddPackageLabelCommandResponse
                    {
                        Result = HandlerResponse.ResultType.Error,
                        ResponseMessage = $"Invalid value format for label key '{request.Label.Key}' with type '{globalLabelKey.ValueType}'. {validationError}"
                    };
                }
            }

            // Add the label
            await _packageRepository.AddPackageLabel(request.PackageId, request.Label, cancellationToken);

            return new AddPackageLabelCommandResponse
            {
                Result = HandlerResponse.ResultType.Success,
                ResponseMessage = "Label added successfully.",
                Label = request.Label
            };
        }
        catch (InvalidOperationException opEx)
        {
            // This catch must stay ahead of the general one; an InvalidOperationException raised
            // inside the try returns its own message to the caller as an Error.
            _logger.LogWarning(opEx, "Validation error adding label to package with ID {PackageId}: {ErrorMessage}", 
                request.PackageId, opEx.Message);
            
            return new AddPackageLabelCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseMessage = opEx.Message
            };
        }
        catch (Exception ex)
        {
            // Every other exception, including an OperationCanceledException from cancellation,
            // becomes InternalError with a fixed message, and the details go only to the log.
            _logger.LogError(ex, "Error adding label to package with ID {PackageId}: {ErrorMessage}", 
                request.PackageId, ex.Message);
            
            return new AddPackageLabelCommandResponse
            {
                Result = HandlerResponse.ResultType.InternalError,
                ResponseMessage = "An error occurred while adding the label."
            };
        }
    }
}
