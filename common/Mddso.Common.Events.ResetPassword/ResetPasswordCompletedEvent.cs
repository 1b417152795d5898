using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.ResetPassword;

/// <summary>
/// Tells the notification service a password was reset.
/// </summary>
[method: JsonConstructor]
[Serializable]
public sealed class ResetPasswordCompletedEvent() : EventBusInternalMessage
{
    public string UserId { get; init; }
}
