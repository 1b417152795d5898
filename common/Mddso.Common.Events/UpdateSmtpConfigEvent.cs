using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;
using Mddso.Common.Data.Entities;

namespace Mddso.Common.Events;

/// <summary>
/// Hands new SMTP settings to the notification service.
/// </summary>
[method: JsonConstructor]
[Serializable]
public sealed class UpdateSmtpConfigEvent() : EventBusInternalMessage
{
    public Smtp? SmtpConfiguration { get; init; }
}
