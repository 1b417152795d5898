// ReSharper disable InconsistentNaming

using System.ComponentModel.DataAnnotations;
using Mddso.Common.Services.Interfaces;
using Jalridex.Mddso.Api.Constants;
using HandlerResponse = Jalridex.Mddso.Api.Mediator.HandlerResponse;

namespace Jalridex.Mddso.Api.Mediator.Highside.DeleteHighsideConfig;

/// <summary>
/// Request to remove one highside configuration, selected by its id.
/// </summary>
public class DeleteHighsideConfigurationCommand : IRequest<DeleteHighsideConfigurationCommandResponse>
{
    public required string ConfigurationId { get; init; }
}

public class DeleteHighsideConfigurationCommandResponse : HandlerResponse;

/// <summary>
/// Checks that the configuration exists before deleting it, so an unknown id yields NotFound
/// instead of the generic error a failed delete returns.
/// </summary>
public class DeleteHighsideConfigurationCommandHandler(
    IHighsideConfigService highsideConfigService)
    : IRequestHandler<DeleteHighsideConfigurationCommand, DeleteHighsideConfigurationCommandResponse>
{
    public async Task<DeleteHighsideConfigurationCommandResponse> Handle(
        DeleteHighsideConfigurationCommand request,
        CancellationToken cancellationToken)
    {
        // Stops before any service call if the request was already cancelled.
        cancellationToken.ThrowIfCancellationRequested();

        var config =
            await highsideConfigService.GetHighsideConfigById(request.ConfigurationId, false,
                cancellationToken);

        // A missing configuration returns NotFound with a message built from the requested id, and
        // no delete is attempted.
        if (config == null)
        {
            return new DeleteHighsideConfigurationCommandResponse
            {
                Result = HandlerResponse.ResultType.NotFound,
                ResponseMessage = CrossDomainMessages.Templates.HighsideConfigWithIdNotFound(request
                    .ConfigurationId)
            };
        }

        var deleted =
            await highsideConfigService.DeleteHighsideConfig(request.ConfigurationId,
                cancellationToken);

        // A false result from the delete is reported as Error with a fixed message, even though
        // the lookup found the configuration.
        if (!deleted)
        {
            return new DeleteHighsideConfigurationCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseMessage = "Highside configuration could not be deleted."
            };
        }

        // Success carries no message.
        return new DeleteHighsideConfigurationCommandResponse
        {
            Result = HandlerResponse.ResultType.Success,
        };
    }
}
