namespace Mddso.Common.Events;

/// <summary>
/// Names the notification-service route for a password-reset request (used through nameof).
/// </summary>
public static class RequestResetPassword
{
}
