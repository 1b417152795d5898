/*
 * Applies a partial update to a stored highside configuration. It loads the existing record by id,
 * then builds a new entity that keeps the stored id, tenant, validity and lowside protocol. The
 * storage fields come from the request when they are non-null. The entity is then saved through
 * the config service, and the outcome is reported as NotFound, Error or Success on the response
 * rather than by throwing.
 */
using MediatR;
using Mddso.Common.Data.Entities;
using Mddso.Common.Services.Interfaces;
using Jalridex.Mddso.Api.Constants;

namespace Jalridex.Mddso.Api.Mediator.Highside.UpdateHighsideConfig;

public class UpdateHighsideConfigurationCommandHandler :
    IRequestHandler<UpdateHighsideConfigurationCommand, UpdateHighsideConfigurationCommandResponse>
{
    private readonly IHighsideConfigService _highsideConfigService;

    public UpdateHighsideConfigurationCommandHandler(IHighsideConfigService highsideConfigService)
    {
        _highsideConfigService = highsideConfigService;
    }

    public async Task<UpdateHighsideConfigurationCommandResponse> Handle(UpdateHighsideConfigurationCommand request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var existingConfig = await _highsideConfigService.GetHighsideConfigById(request.ConfigurationId, false, cancellationToken);

        if (existingConfig == null)
        {
            return new UpdateHighsideConfigurationCommandResponse
            {
                Result = HandlerResponse.ResultType.NotFound,
                ResponseMessage = CrossDomainMessages.Templates.HighsideConfigWithIdNotFound(request.ConfigurationId)
            };
        }

        // A null field in the request keeps the stored value, so this command cannot set a field
        // to null. For example, if the request has StorageName null and the stored value is "A",
        // the saved value stays "A".
        var config = new HighsideConfiguration
        {
            Id = existingConfig.Id,
            TenantId = existingConfig.TenantId,
            Valid = existingConfig.Valid,
            StorageId = request.Configuration.StorageId ?? existingConfig.StorageId,
            StorageName = request.Configuration.StorageName ?? existingConfig.StorageName,
            LowsideStorageName = request.Configuration.LowsideStorageName ?? existingConfig.LowsideStorageName,
            LowsideProtocolType = existingConfig.LowsideProtocolType,
        };

        var result = await _highsideConfigService.UpdateHighsideConfig(config, cancellationToken);

        // UpdateHighsideConfig reports failure as false, which becomes an Error response with a
        // fixed message.
        if (!result)
        {
            return new UpdateHighsideConfigurationCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseMessage = "Highside configuration could not be updated."
            };
        }

        return new UpdateHighsideConfigurationCommandResponse
        {
            Result = HandlerResponse.ResultType.Success
        };
    }
}
