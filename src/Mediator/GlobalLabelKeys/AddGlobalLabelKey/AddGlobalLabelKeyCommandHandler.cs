/*
 * Creates a global label key from the request and refuses a name already in use. The name lookup
 * runs first, and only when it finds nothing is a new entity built and passed to the repository.
 * The created entity is returned on success. Any exception is logged and turned into an Error
 * response carrying its message.
 */
using Microsoft.Extensions.Logging;
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Repositories;
using Mddso.Common.Services.Interfaces;
using MediatR;

namespace Jalridex.Mddso.Api.Mediator.GlobalLabelKeys.AddGlobalLabelKey;

public class AddGlobalLabelKeyCommandHandler : IRequestHandler<AddGlobalLabelKeyCommandRequest, AddGlobalLabelKeyCommandResponse>
{
    private readonly IGlobalLabelKeysRepository _globalLabelKeysRepository;
    private readonly ILogger<AddGlobalLabelKeyCommandHandler> _logger;

    public AddGlobalLabelKeyCommandHandler(
        IGlobalLabelKeysRepository globalLabelKeysRepository,
        ILogger<AddGlobalLabelKeyCommandHandler> logger)
    {
        _globalLabelKeysRepository = globalLabelKeysRepository;
        _logger = logger;
    }

    public async Task<AddGlobalLabelKeyCommandResponse> Handle(AddGlobalLabelKeyCommandRequest request, CancellationToken cancellationToken)
    {
        try
        {
            // Check if a global label key with the same name already exists
            var existingKey = await _globalLabelKeysRepository.GetGlobalLabelKeyByName(request.KeyRequest.Name, cancellationToken);
            // A match on name returns Error rather than NotFound, and nothing is written.
            if (existingKey != null)
            {
                return new AddGlobalLabelKeyCommandResponse
                {
                    Result = HandlerResponse.ResultType.Error,
                    ResponseMessage = $"A global label key with name '{request.KeyRequest.Name}' already exists."
                };
            }

            // Create a new global label key
            var newKey = new GlobalLabelKey
            {
                Id = Guid.NewGuid().ToString(),
                Name = request.KeyRequest.Name,
                Description = request.KeyRequest.Description,
                ValueType = request.KeyRequest.ValueType,
                Options = request.KeyRequest.Options,
                CreatedAt = DateTime.UtcNow,
                LastUpdated = DateTime.UtcNow
            };

            // The Id is a fresh GUID string. CreatedAt and LastUpdated come from two separate
            // DateTime.UtcNow calls, so they can differ by a few ticks.
            await _globalLabelKeysRepository.CreateGlobalLabelKey(newKey, cancellationToken);

            return new AddGlobalLabelKeyCommandResponse
            {
                Result = HandlerResponse.ResultType.Success,
                GlobalKey = newKey
            };
        }
        catch (Exception ex)
        {
            // Exceptions from either repository call land here, and the response passes ex.Message
            // back to the caller.
            _logger.LogError(ex, "Error adding global label key: {Message}", ex.Message);
            return new AddGlobalLabelKeyCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseMessage = $"Failed to add global label key: {ex.Message}"
            };
        }
    }
}
