/*
 * Reads the global highside configuration from the highside config service and copies it into a
 * DTO for the API. When the service returns null, a warning is logged and NotFound is returned
 * with a null Configuration. Otherwise Success carries a DTO with the entity's push behaviour and
 * enabled flag.
 */
using MediatR;
using Mddso.Common.Services.Interfaces;
using Jalridex.Mddso.Api.Dtos.CrossDomain;

namespace Jalridex.Mddso.Api.Mediator.CrossDomain.GlobalHighsideConfiguration
{
    /// <summary>
    /// Handles the command to get the global highside configuration.
    /// </summary>
	public class GetGlobalHighsideConfigurationQueryHandler : IRequestHandler<GetGlobalHighsideConfigurationQuery, GetGlobalHighsideConfigurationQueryResponse>
    {
        private readonly IHighsideConfigService _highsideConfigService;
        private readonly ILogger<GetGlobalHighsideConfigurationQueryHandler> _logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="GetGlobalHighsideConfigurationQueryHandler"/> class.
        /// </summary>
        public GetGlobalHighsideConfigurationQueryHandler(IHighsideConfigService highsideConfigService, ILogger<GetGlobalHighsideConfigurationQueryHandler> logger)
        {
            _highsideConfigService = highsideConfigService;
            _logger = logger;
        }

        /// <inheritdoc/>
        public async Task<GetGlobalHighsideConfigurationQueryResponse> Handle(GetGlobalHighsideConfigurationQuery request, CancellationToken cancellationToken)
        {
            // Cancellation is checked before the read; the same token is passed to the service.
            cancellationToken.ThrowIfCancellationRequested();

            var globalHighSideConfiguration = await _highsideConfigService.GetGlobalHighsideConfig(cancellationToken);

            // Null from the service is the only not-found signal; no other property is inspected.
            if (globalHighSideConfiguration == null)
            {
                _logger.LogWarning("Global highside configuration was not found.");
                return new GetGlobalHighsideConfigurationQueryResponse
                {
                    Result = GetGlobalHighsideConfigurationQueryResponse.ResultType.NotFound,
                    ResponseMessage = "Global highside configuration was not found.",
                    Configuration = null
                };
            }

            // Only PushBehaviour and Enabled are copied, so no other entity data reaches the
            // response. A configuration with Enabled false is still returned as Success.
            return new GetGlobalHighsideConfigurationQueryResponse
            {
                Result = GetGlobalHighsideConfigurationQueryResponse.ResultType.Success,
                Configuration = new GlobalHighsideConfigurationDto
                {
                    PushBehaviour = globalHighSideConfiguration.PushBehaviour,
                    Enabled = globalHighSideConfiguration.Enabled
                }
            };
        }
    }
}
