/*
 * Maps notification event names to message-bus options, all on the "gateway_notification" exchange
 * with the "direct" type; GetOptions looks a name up in the Options dictionary.
 */
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.EventBus.Events;

public static class NotificationEvents
{
    /// <summary>
    /// Only the two SMTP config keys end in "Event"; the others are bare names.
    /// </summary>
    public const string TestSmtpConnection = "TestSmtpConnection";
    public const string TestTeamsConnection = "TestTeamsConnection";
    public const string GetSmtpConfig = "GetSmtpConfigEvent";
    public const string UpdateSmtpConfig = "UpdateSmtpConfigEvent";
    public const string RequestResetPassword = "RequestResetPassword";
    public const string ResetPasswordCompleted = "ResetPasswordCompleted";


    /// <summary>
    /// Entries are built directly rather than through a helper; RequestResetPassword maps to
    /// "reset_password_queue" and routing key "reset_password", without the Request prefix. Being
    /// public, the dictionary can also be read without going through GetOptions.
    /// </summary>
    public static readonly Dictionary<string, EventBusOptions> Options = new()
    {
        {
            NotificationEvents.TestTeamsConnection,
            new EventBusOptions("test_teams_connection_queue", "gateway_notification", "direct", "test_teams_connection")
        },
        {
            NotificationEvents.TestSmtpConnection,
            new EventBusOptions("test_smtp_connection_queue", "gateway_notification", "direct", "test_smtp_connection")
        },
        {
            NotificationEvents.GetSmtpConfig,
            new EventBusOptions("get_smtp_config_queue", "gateway_notification", "direct", "get_smtp_config")
        },
        {
            NotificationEvents.UpdateSmtpConfig,
            new EventBusOptions("update_smtp_config_queue", "gateway_notification", "direct", "update_smtp_config")
        },
        {
            NotificationEvents.RequestResetPassword,
            new EventBusOptions("reset_password_queue", "gateway_notification", "direct", "reset_password")
        },
        {
            NotificationEvents.ResetPasswordCompleted,
            new EventBusOptions("reset_password_completed_queue", "gateway_notification", "direct", "reset_password_completed")
        }
    };

    /// <summary>
    /// Throws KeyNotFoundException for a name that is not in Options.
    /// </summary>
    public static EventBusOptions GetOptions(string key) => NotificationEvents.Options[key];
}
