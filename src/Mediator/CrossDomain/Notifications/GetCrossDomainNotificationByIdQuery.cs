using MediatR;

namespace Jalridex.Mddso.Api.Mediator.CrossDomain.Notifications;

/// <summary>
/// Fetches one cross-domain notification by its identifier.
/// </summary>
public class GetCrossDomainNotificationByIdQuery : IRequest<GetCrossDomainNotificationByIdQueryResponse>
{
	/// <summary>
	/// Identifier of the notification to retrieve.
	/// </summary>
	public required string NotificationId { get; init; }
}
