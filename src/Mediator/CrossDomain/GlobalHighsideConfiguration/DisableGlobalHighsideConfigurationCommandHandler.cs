/*
 * Disables the single global highside configuration through the highside config service and
 * reports the outcome. A false return from the service is read as the configuration not existing:
 * a warning is logged and NotFound is returned with a message. Otherwise Success is returned with
 * no message.
 */
using MediatR;
using Mddso.Common.Services.Interfaces;

namespace Jalridex.Mddso.Api.Mediator.CrossDomain.GlobalHighsideConfiguration
{
    /// <summary>
    /// Handles the command to disable the global highside configuration.
    /// </summary>
	public class DisableGlobalHighsideConfigurationCommandHandler : IRequestHandler<DisableGlobalHighsideConfigurationCommand, DisableGlobalHighsideConfigurationCommandResponse>
	{
        private readonly IHighsideConfigService _highsideConfigService;
        private readonly ILogger<DisableGlobalHighsideConfigurationCommandHandler> _logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="DisableGlobalHighsideConfigurationCommandHandler"/> class.
        /// </summary>
        public DisableGlobalHighsideConfigurationCommandHandler(IHighsideConfigService highsideConfigService, ILogger<DisableGlobalHighsideConfigurationCommandHandler> logger)
        {
            _highsideConfigService = highsideConfigService;
            _logger = logger;
        }

        /// <inheritdoc/>
        public async Task<DisableGlobalHighsideConfigurationCommandResponse> Handle(DisableGlobalHighsideConfigurationCommand request, CancellationToken cancellationToken)
        {
            // Cancellation is checked once, before the service call, and the token is also passed
            // on to that call.
            cancellationToken.ThrowIfCancellationRequested();

            // The service's boolean is the only signal used. False is reported as NotFound, with
            // nothing to disable, rather than as a general error.
            if (await _highsideConfigService.DisableGlobalHighsideConfig(cancellationToken) == false)
            {
                _logger.LogWarning("Global highside configuration was not found, nothing to disable.");
                return new DisableGlobalHighsideConfigurationCommandResponse
                {
                    Result = DisableGlobalHighsideConfigurationCommandResponse.ResultType.NotFound,
                    ResponseMessage = "Global highside configuration was not found."
                };
            }

            return new DisableGlobalHighsideConfigurationCommandResponse
            {
                Result = DisableGlobalHighsideConfigurationCommandResponse.ResultType.Success
            };
        }
    }
}
