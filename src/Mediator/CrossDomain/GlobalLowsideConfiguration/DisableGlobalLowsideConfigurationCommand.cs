/*
 * Turns off the stored global lowside configuration through a MediatR command that carries no
 * data. The handler asks ILowsideConfigService to disable it and maps the boolean it gets back
 * onto the shared HandlerResponse result. False becomes NotFound with a message and a logged
 * warning; true becomes Success with no message.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Mddso.Common.Services.Interfaces;
using static Jalridex.Mddso.Api.Mediator.HandlerResponse;

namespace Jalridex.Mddso.Api.Mediator.CrossDomain.GlobalLowsideConfiguration;

public class DisableGlobalLowsideConfigurationCommand : IRequest<DisableGlobalLowsideConfigurationCommandResponse>
{
}

public class DisableGlobalLowsideConfigurationCommandResponse : HandlerResponse
{
}

public class DisableGlobalLowsideConfigurationCommandHandler : IRequestHandler<DisableGlobalLowsideConfigurationCommand, DisableGlobalLowsideConfigurationCommandResponse>
{
    private readonly ILowsideConfigService _lowsideConfigService;
    private readonly ILogger<DisableGlobalLowsideConfigurationCommandHandler> _logger;

    public DisableGlobalLowsideConfigurationCommandHandler(
        ILowsideConfigService lowsideConfigService,
        ILogger<DisableGlobalLowsideConfigurationCommandHandler> logger)
    {
        _lowsideConfigService = lowsideConfigService;
        _logger = logger;
    }

    public async Task<DisableGlobalLowsideConfigurationCommandResponse> Handle(
        DisableGlobalLowsideConfigurationCommand request,
        CancellationToken cancellationToken)
    {
        // Throws OperationCanceledException before the service is called if the caller has already
        // cancelled, so nothing is changed in that case.
        cancellationToken.ThrowIfCancellationRequested();

        var disabled = await _lowsideConfigService.DisableGlobalLowsideConfig(cancellationToken);
        // A false return is read as there being nothing to disable, not as a failure, so the reply
        // is NotFound rather than Error.
        if (!disabled)
        {
            _logger.LogWarning("Global lowside configuration was not found, nothing to disable.");
            return new DisableGlobalLowsideConfigurationCommandResponse
            {
                Result = ResultType.NotFound,
                ResponseMessage = "Global lowside configuration was not found."
            };
        }

        return new DisableGlobalLowsideConfigurationCommandResponse { Result = ResultType.Success };
    }
}
