/*
 * Reads the global lowside configuration and returns it to the MediatR caller as a DTO. The
 * handler fetches the stored entity from ILowsideConfigService. A null result yields NotFound with
 * a message and no Configuration. Otherwise the reply is Success with a DTO that copies only the
 * highside address and the enabled flag.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Mddso.Common.Services.Interfaces;
using Jalridex.Mddso.Api.Dtos.CrossDomain;
using static Jalridex.Mddso.Api.Mediator.HandlerResponse;

namespace Jalridex.Mddso.Api.Mediator.CrossDomain.GlobalLowsideConfiguration;

public class GetGlobalLowsideConfigurationQuery : IRequest<GetGlobalLowsideConfigurationQueryResponse>
{
}

public class GetGlobalLowsideConfigurationQueryResponse : HandlerResponse
{
    /// <summary>
    /// Left null whenever Result is NotFound; it is set only on Success.
    /// </summary>
    public GetGlobalLowsideConfigurationDto? Configuration { get; init; }
}

public class GetGlobalLowsideConfigurationQueryHandler : IRequestHandler<GetGlobalLowsideConfigurationQuery, GetGlobalLowsideConfigurationQueryResponse>
{
    private readonly ILowsideConfigService _lowsideConfigService;
    private readonly ILogger<GetGlobalLowsideConfigurationQueryHandler> _logger;

    public GetGlobalLowsideConfigurationQueryHandler(
        ILowsideConfigService lowsideConfigService,
        ILogger<GetGlobalLowsideConfigurationQueryHandler> logger)
    {
        _lowsideConfigService = lowsideConfigService;
        _logger = logger;
    }

    public async Task<GetGlobalLowsideConfigurationQueryResponse> Handle(
        GetGlobalLowsideConfigurationQuery request,
        CancellationToken cancellationToken)
    {
        // Throws OperationCanceledException before the service call if cancellation was already
        // requested.
        cancellationToken.ThrowIfCancellationRequested();

        var config = await _lowsideConfigService.GetGlobalLowsideConfig(cancellationToken);
        if (config == null)
        {
            _logger.LogWarning("Global lowside configuration was not found.");
            return new GetGlobalLowsideConfigurationQueryResponse
            {
                Result = ResultType.NotFound,
                ResponseMessage = "Global lowside configuration was not found."
            };
        }

        // Only HighsideAddress and Enabled are copied into the DTO, so other entity data, such as
        // the AuthorizationToken written by the set command, is not part of this reply.
        return new GetGlobalLowsideConfigurationQueryResponse
        {
            Result = ResultType.Success,
            Configuration = new GetGlobalLowsideConfigurationDto
            {
                HighsideAddress = config.HighsideAddress,
                Enabled = config.Enabled
            }
        };
    }
}
