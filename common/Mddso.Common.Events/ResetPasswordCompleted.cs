namespace Mddso.Common.Events;

/// <summary>
/// Names the notification-service route for a finished password reset (used through nameof).
/// </summary>
public static class ResetPasswordCompleted
{
}
