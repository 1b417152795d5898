using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;
using Mddso.Common.Data.Entities;

namespace Mddso.Common.Events;

/// <summary>
/// Asks the notification service to send a test mail with the given SMTP settings.
/// </summary>
[method: JsonConstructor]
[Serializable]
public sealed class TestSmtpRpcEvent() : EventBusInternalMessage
{
    public Smtp SmtpConfiguration { get; init; }
    public string Recipient { get; init; }
}
