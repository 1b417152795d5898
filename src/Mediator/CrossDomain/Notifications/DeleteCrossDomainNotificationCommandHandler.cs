/*
 * Deletes a cross-domain notification by id through the notification service. It looks the
 * notification up first, so a missing id is reported as NotFound rather than as a failed delete.
 * The lookup and the delete are separate service calls that share the request's cancellation
 * token. A false return from the delete maps to Error, and only a confirmed delete yields Success,
 * with no message.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Mddso.Common.Services.Classes;
using Jalridex.Mddso.Api.Constants;

namespace Jalridex.Mddso.Api.Mediator.CrossDomain.Notifications;

public class DeleteCrossDomainNotificationCommandHandler
	: IRequestHandler<DeleteCrossDomainNotificationCommand, DeleteCrossDomainNotificationCommandResponse>
{
	private readonly ICrossDomainNotificationService _crossDomainNotificationService;
	private readonly ILogger<DeleteCrossDomainNotificationCommandHandler> _logger;

	public DeleteCrossDomainNotificationCommandHandler(
		ICrossDomainNotificationService crossDomainNotificationService,
		ILogger<DeleteCrossDomainNotificationCommandHandler> logger)
	{
		_crossDomainNotificationService = crossDomainNotificationService;
		_logger = logger;
	}

	public async Task<DeleteCrossDomainNotificationCommandResponse> Handle(
		DeleteCrossDomainNotificationCommand request,
		CancellationToken cancellationToken)
	{
		// Cancellation is checked once, before any service call; after that, cancellation depends
		// on the token passed to the service.
		cancellationToken.ThrowIfCancellationRequested();

		var notification = await _crossDomainNotificationService.GetById(
			request.NotificationId,
			cancellationToken);

		if (notification == null)
		{
			_logger.LogWarning("Cross-domain notification '{NotificationId}' was not found.", request.NotificationId);

			return new DeleteCrossDomainNotificationCommandResponse
			{
				Result = HandlerResponse.ResultType.NotFound,
				ResponseMessage = CrossDomainMessages.Templates.NotificationNotFound(request.NotificationId)
			};
		}

		// Reached only when the lookup found the notification; false here means the service did
		// not remove it.
		var deleted = await _crossDomainNotificationService.Delete(request.NotificationId, cancellationToken);
		if (!deleted)
		{
			_logger.LogError("Cross-domain notification '{NotificationId}' could not be deleted.", request.NotificationId);

			return new DeleteCrossDomainNotificationCommandResponse
			{
				Result = HandlerResponse.ResultType.Error,
				ResponseMessage = "The notification could not be deleted."
			};
		}

		return new DeleteCrossDomainNotificationCommandResponse
		{
			Result = HandlerResponse.ResultType.Success
		};
	}
}
