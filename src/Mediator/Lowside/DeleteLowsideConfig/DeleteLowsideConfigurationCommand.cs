using Microsoft.Extensions.Logging;
using Mddso.Common.Data.Entities;
using Mddso.Common.Services.Interfaces;
using Jalridex.Mddso.Api.Constants;
using Jalridex.Mddso.Api.Helpers;
using static Jalridex.Mddso.Api.Mediator.HandlerResponse;

namespace Jalridex.Mddso.Api.Mediator.Lowside.DeleteLowsideConfig;

using MediatR;

/// <summary>
/// Command to delete an existing Lowside configurations.
/// </summary>
public class DeleteLowsideConfigurationCommand : IRequest<DeleteLowsideConfigurationCommandResponse>
{
    /// <summary>
    ///  Gets the configuration ID.
    /// </summary>
    public required string ConfigurationId { get; init; }
}

/// <summary>
/// Response to the <see cref="DeleteLowsideConfigurationCommand"/> request.
/// </summary>
public class DeleteLowsideConfigurationCommandResponse : HandlerResponse;

/// <summary>
/// Handles the <see cref="DeleteLowsideConfigurationCommand"/> request.
/// </summary>
public class DeleteLowsideConfigurationCommandHandler : IRequestHandler<DeleteLowsideConfigurationCommand, DeleteLowsideConfigurationCommandResponse>
{
    private readonly ICrossDomainClient _crossDomainClient;
    private readonly ILowsideConfigService _lowsideConfigService;
    private readonly ILogger<DeleteLowsideConfigurationCommandHandler> _logger;

    /// <summary>
    /// Instantiates a new instance of the <see cref="DeleteLowsideConfigurationCommandHandler"/> class.
    /// </summary>
    /// <param name="crossDomainClient">The cross domain client used to send notifications to the highside.</param>
    /// <param name="lowsideConfigService">The service for handling lowside configurations.</param>
    /// <param name="logger">The logger.</param>
    public DeleteLowsideConfigurationCommandHandler(ICrossDomainClient crossDomainClient, ILowsideConfigService lowsideConfigService,
        ILogger<DeleteLowsideConfigurationCommandHandler> logger)
    {
        _crossDomainClient = crossDomainClient;
        _lowsideConfigService = lowsideConfigService;
        _logger = logger;
    }

    /// <summary>
    /// Handles the delete lowside configuration command.
    /// </summary>
    /// <param name="request">The request.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>The response to the command.</returns>
    public async Task<DeleteLowsideConfigurationCommandResponse> Handle(DeleteLowsideConfigurationCommand request, CancellationToken cancellationToken)
    {
        // Cancellation is honoured only up to this point. After that, the lookup and the delete
        // get the token, but the notification step does not.
        cancellationToken.ThrowIfCancellationRequested();
        // The entity is loaded before deleting, because its storage name and protocol type are
        // needed later for the highside notification.
        var existing = await _lowsideConfigService.GetLowsideConfigById(request.ConfigurationId, false, cancellationToken);

        // A missing ID returns NotFound, so a repeated delete of the same ID gets NotFound rather
        // than Success.
        if (existing == null)
        {
            return new DeleteLowsideConfigurationCommandResponse
            {
                Result = ResultType.NotFound,
                ResponseMessage = CrossDomainMessages.Templates.LowsideConfigWithIdNotFound(request.ConfigurationId)
            };
        }

        // A false result means nothing was removed, so the highside is not notified.
        var deleteSuccessful = await _lowsideConfigService.DeleteLowsideConfig(request.ConfigurationId, cancellationToken);

        if (!deleteSuccessful)
        {
            return new DeleteLowsideConfigurationCommandResponse
            {
                Result = ResultType.Error,
                ResponseMessage = "Lowside configuration could not be deleted."
            };
        }

        // From here on, CancellationToken.None is used, so a cancelled request cannot leave the
        // highside unaware of a delete that has already been committed.
        var globalConfig = await _lowsideConfigService.GetGlobalLowsideConfig(CancellationToken.None);
        // When the global configuration is missing or disabled, the notification is skipped and
        // the delete still reports success.
        if (globalConfig is { Enabled: true })
        {
            try
            {
                // The notification is built from the entity read before the delete, because the
                // record no longer exists at this point.
                await _crossDomainClient.SendLowsideConfigurationNotification(globalConfig.HighsideAddress, globalConfig.AuthorizationToken, new LowsideConfigurationNotification
                {
                    ChangeType = LowsideConfigurationChangeType.Deleted,
                    StorageName = existing.StorageName,
                    ProtocolType = existing.ProtocolType
                }, CancellationToken.None);
            }
            catch (Exception ex)
            {
                // A failed notification is only logged as a warning. The local delete stands and
                // the caller still gets Success.
                _logger.LogWarning(ex, "Could not notify highside of lowside configuration deletion: {HighsideAddress}.", globalConfig.HighsideAddress);
            }
        }

        return new DeleteLowsideConfigurationCommandResponse
        {
            Result = ResultType.Success
        };
    }
}
