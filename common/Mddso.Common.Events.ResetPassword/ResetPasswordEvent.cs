using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.ResetPassword;

/// <summary>
/// Asks the notification service to mail a password-reset link.
/// </summary>
[method: JsonConstructor]
[Serializable]
public sealed class ResetPasswordEvent() : EventBusInternalMessage
{
    public string UserId { get; init; }
    public string SecureToken { get; init; }
}
