/*
 * Fetches one cross-domain notification by id from the notification service and maps it to a DTO
 * for the API. A null lookup result is logged as a warning and returned as NotFound, with a
 * message built from the id. Otherwise the entity's fields are copied into a
 * CrossDomainNotificationDto and returned under Success.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Mddso.Common.Services.Classes;
using Jalridex.Mddso.Api.Constants;

namespace Jalridex.Mddso.Api.Mediator.CrossDomain.Notifications;

public class GetCrossDomainNotificationByIdQueryHandler
	: IRequestHandler<GetCrossDomainNotificationByIdQuery, GetCrossDomainNotificationByIdQueryResponse>
{
	private readonly ICrossDomainNotificationService _crossDomainNotificationService;
	private readonly ILogger<GetCrossDomainNotificationByIdQueryHandler> _logger;

	public GetCrossDomainNotificationByIdQueryHandler(
		ICrossDomainNotificationService crossDomainNotificationService,
		ILogger<GetCrossDomainNotificationByIdQueryHandler> logger)
	{
		_crossDomainNotificationService = crossDomainNotificationService;
		_logger = logger;
	}

	public async Task<GetCrossDomainNotificationByIdQueryResponse> Handle(
		GetCrossDomainNotificationByIdQuery request,
		CancellationToken cancellationToken)
	{
		// Cancellation is checked once, before the lookup; after that, cancellation depends on the
		// token passed to the service.
		cancellationToken.ThrowIfCancellationRequested();

		var notification = await _crossDomainNotificationService.GetById(
			request.NotificationId,
			cancellationToken);

		if (notification == null)
		{
			_logger.LogWarning("Cross-domain notification '{NotificationId}' was not found.", request.NotificationId);

			return new GetCrossDomainNotificationByIdQueryResponse
			{
				Result = HandlerResponse.ResultType.NotFound,
				ResponseMessage = CrossDomainMessages.Templates.NotificationNotFound(request.NotificationId)
			};
		}

		// The DTO copies Id, StorageName, ProtocolType, ChangeType, ReceivedAt and Acknowledged
		// one by one. A new entity field must be added here and in the list handler before clients
		// can see it.
		return new GetCrossDomainNotificationByIdQueryResponse
		{
			Result = HandlerResponse.ResultType.Success,
			Notification = new Dtos.CrossDomain.CrossDomainNotificationDto
			{
				Id = notification.Id,
				StorageName = notification.StorageName,
				ProtocolType = notification.ProtocolType,
				ChangeType = notification.ChangeType,
				ReceivedAt = notification.ReceivedAt,
				Acknowledged = notification.Acknowledged
			}
		};
	}
}
