/*
 * Stores the global highside configuration but refuses to enable it while the global lowside
 * configuration is enabled. The lowside lookup only runs when the request enables highside. The
 * request DTO is then copied into a new entity and handed to the highside config service, and a
 * false return becomes an Error. Both refusals log an error and return Error with a message, while
 * success returns Success alone.
 */
using MediatR;
using Mddso.Common.Services.Interfaces;

namespace Jalridex.Mddso.Api.Mediator.CrossDomain.GlobalHighsideConfiguration
{
    /// <summary>
    /// Handles the command to set the global highside configuration.
    /// </summary>
	public class SetGlobalHighsideConfigurationCommandHandler : IRequestHandler<SetGlobalHighsideConfigurationCommand, SetGlobalHighsideConfigurationCommandResponse>
	{
        private readonly ILowsideConfigService _lowsideConfigService;
        private readonly IHighsideConfigService _highsideConfigService;
        private readonly ILogger<SetGlobalHighsideConfigurationCommandHandler> _logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="SetGlobalHighsideConfigurationCommandHandler"/> class.
        /// </summary>
        public SetGlobalHighsideConfigurationCommandHandler(ILowsideConfigService lowsideConfigService, IHighsideConfigService highsideConfigService, ILogger<SetGlobalHighsideConfigurationCommandHandler> logger)
        {
            _lowsideConfigService = lowsideConfigService;
            _highsideConfigService = highsideConfigService;
            _logger = logger;
        }

        /// <inheritdoc/>
        public async Task<SetGlobalHighsideConfigurationCommandResponse> Handle(SetGlobalHighsideConfigurationCommand request, CancellationToken cancellationToken)
        {
            // Cancellation is checked once before any service call; later calls receive the token.
            cancellationToken.ThrowIfCancellationRequested();

            // A request with Enabled false skips the lowside lookup, so it is accepted whatever
            // the lowside state.
            if (request.Configuration.Enabled)
            {
                var lowsideConfig = await _lowsideConfigService.GetGlobalLowsideConfig(cancellationToken);
                // A missing (null) lowside configuration and one with Enabled false both pass;
                // only an explicit true blocks. Example: request Enabled true with lowside Enabled
                // true gives Error and nothing is written, while lowside null goes on to the write
                // below.
                if (lowsideConfig?.Enabled == true)
                {
                    _logger.LogError("Global highside configuration cannot be enabled while the global lowside configuration is active.");
                    return new SetGlobalHighsideConfigurationCommandResponse
                    {
                        Result = SetGlobalHighsideConfigurationCommandResponse.ResultType.Error,
                        ResponseMessage = "Global highside configuration cannot be enabled while the global lowside configuration is active."
                    };
                }
            }

            // The entity is built fresh from the request, not read and modified, and only
            // PushBehaviour and Enabled are set on it.
            global::Mddso.Common.Data.Entities.GlobalHighsideConfiguration configurationToSet = new()
            {
                PushBehaviour = request.Configuration.PushBehaviour,
                Enabled = request.Configuration.Enabled
            };

            // The service reports failure only by returning false, which becomes an Error with a
            // fixed message.
            if (await _highsideConfigService.SetGlobalHighsideConfig(configurationToSet, cancellationToken) == false)
            {
                _logger.LogError("Global highside configuration could not be updated.");
                return new SetGlobalHighsideConfigurationCommandResponse
                {
                    Result = SetGlobalHighsideConfigurationCommandResponse.ResultType.Error,
                    ResponseMessage = "Global highside configuration could not be updated."
                };
            }

            return new SetGlobalHighsideConfigurationCommandResponse
            {
                Result = SetGlobalHighsideConfigurationCommandResponse.ResultType.Success
            };
        }
    }
}
