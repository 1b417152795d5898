/*
 * Changes one label value on a stored package after a chain of guard checks, each returning early
 * with its own result code. The package must exist, must already carry the label key (compared
 * case-insensitively), and the key must not be system-defined; only then is the global key
 * configuration read. With a configuration, the new value is validated and the type defaults to
 * the configured one; without one, the value and optional type go to the repository as given.
 * Repository InvalidOperationExceptions map to NotFound, and all other exceptions map to
 * InternalError.
 */
using MediatR;
using Mddso.Common.Data.Repositories;
using Microsoft.Extensions.Logging;

namespace Jalridex.Mddso.Api.Mediator.Packages.UpdatePackageLabel
{
    /// <summary>
    /// Update package label
    /// </summary>
    public class UpdatePackageLabelCommandHandler : IRequestHandler<UpdatePackageLabelCommandRequest, UpdatePackageLabelCommandResponse>
    {
        private readonly IPackageRepository _packageRepository;

        /// <summary>
        /// Source of per-key configuration such as the expected value type; a key that has no entry
        /// here is still allowed.
        /// </summary>
        private readonly IGlobalLabelKeysRepository _globalLabelKeysRepository;

        private readonly ILogger<UpdatePackageLabelCommandHandler> _logger;
        /// <summary>
        /// Update package label
        /// </summary>
        public UpdatePackageLabelCommandHandler(IPackageRepository packageRepository, IGlobalLabelKeysRepository globalLabelKeysRepository, ILogger<UpdatePackageLabelCommandHandler> logger)
        {
            _packageRepository = packageRepository;
            _globalLabelKeysRepository = globalLabelKeysRepository;
            _logger = logger;
        }
        /// <summary>
        /// Update package label
        /// </summary>
        public async Task<UpdatePackageLabelCommandResponse> Handle(UpdatePackageLabelCommandRequest request, CancellationToken cancellationToken)
        {
            try
            {
                var existingPackage = await _packageRepository.GetPackageById(request.PackageId, cancellationToken);

                if (existingPackage is null)
                {
                    return new UpdatePackageLabelCommandResponse
                    {
                        Result = HandlerResponse.ResultType.NotFound,
                        ResponseMessage = $"Package with ID {request.PackageId} not found."
                    };
                }

                // A null Labels collection is treated like a missing key. OrdinalIgnoreCase means
                // a stored label "Env" is found by a request for "env".
                if (existingPackage.Labels == null ||
                    !existingPackage.Labels.Any(l => l.Key.Equals(request.LabelKey, StringComparison.OrdinalIgnoreCase)))
                {
                    return new UpdatePackageLabelCommandResponse
                    {
                        Result = HandlerResponse.ResultType.NotFound,
                        ResponseMessage = $"Label with key '{request.LabelKey}' not found in package {request.PackageId}."
                    };
                }

                // Check if it's a system-defined key
                if (global::Mddso.Common.Helpers.Packages.SystemLabelKeysHelper.IsSystemDefinedKey(request.LabelKey))
                {
                    // This check runs after the existence checks, so a system-defined key that the
                    // package lacks is reported as NotFound rather than Error.
                    return new UpdatePackageLabelCommandResponse
                    {
                        Result = HandlerResponse.ResultType.Error,
                        ResponseMessage = $"Cannot update system-defined label key '{request.LabelKey}'."
                    };
                }

                // Try to get the global label key configuration
                var globalLabelKey = await _globalLabelKeysRepository.GetGlobalLabelKeyByName(request.LabelKey, cancellationToken);

                // A null configuration means the key is free-form: no validation runs, and the
                // else branch stores the value with whatever type the request gave, possibly null.
                if (globalLabelKey != null)
                {
                    // The request's type wins when it is given; if NewValueType is null and the
                    // configuration's ValueType is T, then T is what gets stored.
                    var valueType = request.NewValueType ?? globalLabelKey.ValueType;

                    // Validate the value according to the type
                    var (isValid, validationMessage) = global::Mddso.Common.Validators.LabelValueValidator.ValidateValueByType(
                        request.NewValue,
                        globalLabelKey);

                    // The validator receives the whole configured key record, and the error
                    // message reports the configured type.
                    if (!isValid)
                    {
                        return new UpdatePackageLabelCommandResponse
                        {
                            Result = HandlerResponse.ResultType.Error,
                            ResponseMessage = $"Invalid value format for label key '{request.LabelKey}' with type '{globalLabelKey.ValueType}'. {validationMessage}"
                        };
                    }

                    // Update with type enforcement
                    await _packageRepository.UpdatePackageLabel(
                        request.PackageId,
                        request.LabelKey,
                        request.NewValue,
                        valueType,
                        cancellationToken);
                }
                else
                {
                    // Update without key configuration
                    await _packageRepository.UpdatePackageLabel(
                        request.PackageId,
                        request.LabelKey,
                        request.NewValue,
                        request.NewValueType,
                        cancellationToken);
                }

                return new UpdatePackageLabelCommandResponse
                {
                    Result = HandlerResponse.ResultType.Success,
                    ResponseMessage = "Label updated successfully."
                };
            }
            catch (InvalidOperationException ex)
            {
                // This catch must come before the general one, since C# rejects a specific catch
                // placed after a catch of its base type.
                _logger.LogError(ex, "Operation error when updating label for package {PackageId}: {ErrorMessage}",
                    request.PackageId, ex.Message);

                // The exception's own message goes back to the caller here, unlike the generic
                // text used for other failures.
                return new UpdatePackageLabelCommandResponse
                {
                    Result = HandlerResponse.ResultType.NotFound,
                    ResponseMessage = ex.Message
                };
            }
            catch (Exception ex)
            {
                // Any other failure, cancellation included, becomes InternalError.
                _logger.LogError(ex, "Error updating label for package with ID {PackageId}: {ErrorMessage}",
                    request.PackageId, ex.Message);

                return new UpdatePackageLabelCommandResponse
                {
                    Result = HandlerResponse.ResultType.InternalError,
                    ResponseMessage = "An error occurred while updating the label."
                };
            }
        }
    }
}
