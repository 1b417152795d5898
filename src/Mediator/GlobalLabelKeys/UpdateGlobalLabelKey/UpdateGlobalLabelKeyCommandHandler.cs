/*
 * Updates an existing global label key by id. The key is loaded first, and a missing one yields
 * NotFound. When the requested name differs from the stored one, a name lookup rejects the change
 * if another key already holds that name. The loaded entity is then changed in place, saved
 * through the repository and returned. Any exception is logged and returned as Error with its
 * message.
 */
using Microsoft.Extensions.Logging;
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Repositories;
using Mddso.Common.Services.Interfaces;
using MediatR;

namespace Jalridex.Mddso.Api.Mediator.GlobalLabelKeys.UpdateGlobalLabelKey;

public class UpdateGlobalLabelKeyCommandHandler : IRequestHandler<UpdateGlobalLabelKeyCommandRequest, UpdateGlobalLabelKeyCommandResponse>
{
    private readonly IGlobalLabelKeysRepository _globalLabelKeysRepository;
    private readonly ILogger<UpdateGlobalLabelKeyCommandHandler> _logger;

    public UpdateGlobalLabelKeyCommandHandler(
        IGlobalLabelKeysRepository globalLabelKeysRepository,
        ILogger<UpdateGlobalLabelKeyCommandHandler> logger)
    {
        _globalLabelKeysRepository = globalLabelKeysRepository;
        _logger = logger;
    }

    public async Task<UpdateGlobalLabelKeyCommandResponse> Handle(UpdateGlobalLabelKeyCommandRequest request, CancellationToken cancellationToken)
    {
        try
        {
            // Check if the global label key exists
            var existingKey = await _globalLabelKeysRepository.GetGlobalLabelKeyById(request.Id, cancellationToken);
            if (existingKey == null)
            {
                return new UpdateGlobalLabelKeyCommandResponse
                {
                    Result = HandlerResponse.ResultType.NotFound,
                    ResponseMessage = $"Global label key with id '{request.Id}' not found."
                };
            }

            // Check if another key with the same name already exists (excluding current key)
            if (existingKey.Name != request.KeyRequest.Name)
            {
                // The lookup runs only when the name changes, so keeping the current name skips
                // it. A match counts as a conflict only when it belongs to a different id.
                var keyWithSameName = await _globalLabelKeysRepository.GetGlobalLabelKeyByName(request.KeyRequest.Name, cancellationToken);
                if (keyWithSameName != null && keyWithSameName.Id != request.Id)
                {
                    return new UpdateGlobalLabelKeyCommandResponse
                    {
                        Result = HandlerResponse.ResultType.Error,
                        ResponseMessage = $"Another global label key with name '{request.KeyRequest.Name}' already exists."
                    };
                }
            }

            // Update the global label key
            existingKey.Name = request.KeyRequest.Name;
            // Each field from the request overwrites the stored value, including Description and
            // Options, so the request must carry the full desired state.
            existingKey.Description = request.KeyRequest.Description;
            existingKey.ValueType = request.KeyRequest.ValueType;
            existingKey.Options = request.KeyRequest.Options;
            existingKey.Updated = DateTime.UtcNow;

            // The same mutated instance is saved and then returned as GlobalKey.
            await _globalLabelKeysRepository.UpdateGlobalLabelKey(existingKey, cancellationToken);

            return new UpdateGlobalLabelKeyCommandResponse
            {
                Result = HandlerResponse.ResultType.Success,
                GlobalKey = existingKey
            };
        }
        catch (Exception ex)
        {
            // Exceptions from any of the repository calls are reported here as Error with the
            // exception text.
            _logger.LogError(ex, "Error updating global label key: {Message}", ex.Message);
            return new UpdateGlobalLabelKeyCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseMessage = $"Failed to update global label key: {ex.Message}"
            };
        }
    }
}
