using MediatR;

namespace Jalridex.Mddso.Api.Mediator.CrossDomain.Notifications;

/// <summary>
/// Deletes a single cross-domain notification by its identifier.
/// </summary>
public class DeleteCrossDomainNotificationCommand : IRequest<DeleteCrossDomainNotificationCommandResponse>
{
	/// <summary>
	/// Identifier of the notification to delete.
	/// </summary>
	public required string NotificationId { get; init; }
}
