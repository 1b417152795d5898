using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events;

/// <summary>
/// Asks the notification service for its SMTP settings.
/// </summary>
[method: JsonConstructor]
[Serializable]
public sealed class GetSmtpConfigEvent() : EventBusInternalMessage
{

}
