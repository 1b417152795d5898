/*
 * Returns all cross-domain notifications from the service as DTOs under Success and logs how many
 * were retrieved. No filtering or paging happens here. The handler has no failure path of its own,
 * so service exceptions propagate to the caller.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Mddso.Common.Services.Classes;

namespace Jalridex.Mddso.Api.Mediator.CrossDomain.Notifications;

public class GetCrossDomainNotificationsQueryHandler
	: IRequestHandler<GetCrossDomainNotificationsQuery, GetCrossDomainNotificationsQueryResponse>
{
	private readonly ICrossDomainNotificationService _crossDomainNotificationService;
	private readonly ILogger<GetCrossDomainNotificationsQueryHandler> _logger;

	public GetCrossDomainNotificationsQueryHandler(
		ICrossDomainNotificationService crossDomainNotificationService,
		ILogger<GetCrossDomainNotificationsQueryHandler> logger)
	{
		_crossDomainNotificationService = crossDomainNotificationService;
		_logger = logger;
	}

	public async Task<GetCrossDomainNotificationsQueryResponse> Handle(
		GetCrossDomainNotificationsQuery request,
		CancellationToken cancellationToken)
	{
		cancellationToken.ThrowIfCancellationRequested();

		var notifications = await _crossDomainNotificationService.GetAll(cancellationToken);
		// Count() enumerates the service result once for this log line, and the DTO mapping below
		// enumerates it again.
		_logger.LogInformation("Retrieved {Count} cross-domain notifications.", notifications.Count());

		// Select is deferred, so the DTOs are created when the response's Notifications are
		// enumerated, not inside this method.
		return new GetCrossDomainNotificationsQueryResponse
		{
			Result = HandlerResponse.ResultType.Success,
			Notifications = notifications.Select(n => new Dtos.CrossDomain.CrossDomainNotificationDto
			{
				Id = n.Id,
				StorageName = n.StorageName,
				ProtocolType = n.ProtocolType,
				ChangeType = n.ChangeType,
				ReceivedAt = n.ReceivedAt,
				Acknowledged = n.Acknowledged
			})
		};
	}
}
