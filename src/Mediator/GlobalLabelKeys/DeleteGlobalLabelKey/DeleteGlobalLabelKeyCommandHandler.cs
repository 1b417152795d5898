/*
 * Deletes a global label key by id in three checked steps: the key is loaded by id, its name is
 * tested with SystemLabelKeysHelper, and only then is the repository delete called. A missing key
 * yields NotFound and a system-defined key yields Error. Any thrown exception is logged and
 * returned as Error with its message.
 */
using Microsoft.Extensions.Logging;
using Mddso.Common.Data.Repositories;
using Mddso.Common.Helpers.Packages;
using Mddso.Common.Services.Interfaces;
using MediatR;

namespace Jalridex.Mddso.Api.Mediator.GlobalLabelKeys.DeleteGlobalLabelKey;

public class DeleteGlobalLabelKeyCommandHandler : IRequestHandler<DeleteGlobalLabelKeyCommandRequest, DeleteGlobalLabelKeyCommandResponse>
{
    private readonly IGlobalLabelKeysRepository _globalLabelKeysRepository;
    private readonly ILogger<DeleteGlobalLabelKeyCommandHandler> _logger;

    public DeleteGlobalLabelKeyCommandHandler(
        IGlobalLabelKeysRepository globalLabelKeysRepository,
        ILogger<DeleteGlobalLabelKeyCommandHandler> logger)
    {
        _globalLabelKeysRepository = globalLabelKeysRepository;
        _logger = logger;
    }

    public async Task<DeleteGlobalLabelKeyCommandResponse> Handle(DeleteGlobalLabelKeyCommandRequest request, CancellationToken cancellationToken)
    {
        try
        {
            // Check if the global label key exists
            var existingKey = await _globalLabelKeysRepository.GetGlobalLabelKeyById(request.Id, cancellationToken);
            if (existingKey == null)
            {
                return new DeleteGlobalLabelKeyCommandResponse
                {
                    Result = HandlerResponse.ResultType.NotFound,
                    ResponseMessage = $"Global label key with id '{request.Id}' not found."
                };
            }

            // Prevent deletion of system-defined keys
            if (SystemLabelKeysHelper.IsSystemDefinedKey(existingKey.Name))
            {
                // The guard works on the key's current Name and not on its id.
                return new DeleteGlobalLabelKeyCommandResponse
                {
                    Result = HandlerResponse.ResultType.Error,
                    ResponseMessage = $"Cannot delete system-defined label key '{existingKey.Name}'."
                };
            }

            // The delete passes the request id rather than the loaded entity. The Success response
            // carries no other data.
            await _globalLabelKeysRepository.DeleteGlobalLabelKey(request.Id, cancellationToken);

            return new DeleteGlobalLabelKeyCommandResponse
            {
                Result = HandlerResponse.ResultType.Success
            };
        }
        catch (Exception ex)
        {
            // Errors from the lookup or from the delete both end up here and are reported as Error
            // rather than InternalError.
            _logger.LogError(ex, "Error deleting global label key: {Message}", ex.Message);
            return new DeleteGlobalLabelKeyCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseMessage = $"Failed to delete global label key: {ex.Message}"
            };
        }
    }
}
