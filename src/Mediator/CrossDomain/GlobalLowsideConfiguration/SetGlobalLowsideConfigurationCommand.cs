/*
 * Validates and stores the global lowside configuration sent in a MediatR command. When the
 * request enables it, the handler first refuses if the global highside configuration is currently
 * enabled, then checks through ICrossDomainClient that the given highside address is reachable;
 * either failure returns Error before anything is saved. A disabled configuration skips both
 * checks. The DTO is then copied into a new GlobalLowsideConfiguration entity and passed to
 * ILowsideConfigService, whose boolean result picks Success or Error.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Mddso.Common.Data.Entities;
using Mddso.Common.Services.Interfaces;
using Jalridex.Mddso.Api.Constants;
using Jalridex.Mddso.Api.Dtos.CrossDomain;
using Jalridex.Mddso.Api.Helpers;
using static Jalridex.Mddso.Api.Mediator.HandlerResponse;

namespace Jalridex.Mddso.Api.Mediator.CrossDomain.GlobalLowsideConfiguration;

public class SetGlobalLowsideConfigurationCommand : IRequest<SetGlobalLowsideConfigurationCommandResponse>
{
    /// <summary>
    /// Marked required, so every initializer must set it; the handler reads its Enabled,
    /// HighsideAddress and AuthorizationToken.
    /// </summary>
    public required GlobalLowsideConfigurationDto Configuration { get; init; }
}

public class SetGlobalLowsideConfigurationCommandResponse : HandlerResponse
{
}

public class SetGlobalLowsideConfigurationCommandHandler : IRequestHandler<SetGlobalLowsideConfigurationCommand, SetGlobalLowsideConfigurationCommandResponse>
{
    private readonly ILowsideConfigService _lowsideConfigService;
    private readonly IHighsideConfigService _highsideConfigService;
    private readonly ICrossDomainClient _crossDomainClient;
    private readonly ILogger<SetGlobalLowsideConfigurationCommandHandler> _logger;

    public SetGlobalLowsideConfigurationCommandHandler(
        ILowsideConfigService lowsideConfigService,
        IHighsideConfigService highsideConfigService,
        ICrossDomainClient crossDomainClient,
        ILogger<SetGlobalLowsideConfigurationCommandHandler> logger)
    {
        _lowsideConfigService = lowsideConfigService;
        _highsideConfigService = highsideConfigService;
        _crossDomainClient = crossDomainClient;
        _logger = logger;
    }

    public async Task<SetGlobalLowsideConfigurationCommandResponse> Handle(
        SetGlobalLowsideConfigurationCommand request,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Both checks run only when enabling; saving a configuration with Enabled false needs
        // neither the highside state nor a reachable address.
        if (request.Configuration.Enabled)
        {
            var highsideConfig = await _highsideConfigService.GetGlobalHighsideConfig(cancellationToken);
            // The ?. together with == true treats a missing highside configuration the same as a
            // disabled one, so only an enabled highside configuration blocks this command.
            if (highsideConfig?.Enabled == true)
            {
                _logger.LogError("Global lowside configuration cannot be enabled while the global highside configuration is active.");
                return new SetGlobalLowsideConfigurationCommandResponse
                {
                    Result = ResultType.Error,
                    ResponseMessage = "Global lowside configuration cannot be enabled while the global highside configuration is active."
                };
            }

            // Reachability is checked before anything is written, so an unreachable address leaves
            // the stored configuration as it was.
            var isReachable = await _crossDomainClient.IsHighsideReachableAsync(
                request.Configuration.HighsideAddress, cancellationToken);
            if (!isReachable)
            {
                _logger.LogError("Highside address {Address} is not reachable.", request.Configuration.HighsideAddress);
                return new SetGlobalLowsideConfigurationCommandResponse
                {
                    Result = ResultType.Error,
                    ResponseMessage = CrossDomainMessages.Templates.HighsideAddressNotReachable(request.Configuration.HighsideAddress)
                };
            }
        }

        // global:: is needed here: inside the Jalridex.Mddso namespace a bare Mddso would resolve
        // to Jalridex.Mddso, and the bare name GlobalLowsideConfiguration would resolve to this
        // file's own namespace rather than the entity.
        var config = new global::Mddso.Common.Data.Entities.GlobalLowsideConfiguration
        {
            HighsideAddress = request.Configuration.HighsideAddress,
            AuthorizationToken = request.Configuration.AuthorizationToken,
            Enabled = request.Configuration.Enabled
        };

        // By this point any checks for enabling have passed, so a false result and its Error reply
        // concern only the save itself.
        var result = await _lowsideConfigService.SetGlobalLowsideConfig(config, cancellationToken);
        if (!result)
        {
            _logger.LogError("Global lowside configuration could not be updated.");
            return new SetGlobalLowsideConfigurationCommandResponse
            {
                Result = ResultType.Error,
                ResponseMessage = "Global lowside configuration could not be updated."
            };
        }

        return new SetGlobalLowsideConfigurationCommandResponse { Result = ResultType.Success };
    }
}
