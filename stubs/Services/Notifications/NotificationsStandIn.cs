// Stand-in for the platform's notification service: the reset-password mails are logged (with the reset
// token) at Information level instead of mailed; the SMTP and Teams connection tests are real (see
// NotificationsStandIn.ConnectionTests.cs). Not the real service.
using jalridex.mdss.eventbus.common;
using Jalridex.Mddso.Api.EventBus.Events;
using Mddso.Common.Data.Repositories;
using Mddso.Common.Events;
using Mddso.Common.Events.Teams;
using Mddso.Common.Events.ResetPassword;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Jalridex.StandIn.Services.Notifications;

/// <summary>
/// Consumes the gateway's fire-and-forget reset-password notifications and logs each mail; answers
/// the SMTP and Teams connection tests.
/// </summary>
internal sealed partial class NotificationsStandIn(
    IEventBusFactory eventBusFactory,
    IUserRepository userRepository,
    ISmtpRepository smtpRepository,
    IServiceScopeFactory scopeFactory,
    ILogger<NotificationsStandIn> logger) : IHostedService
{
    public async Task StartAsync(CancellationToken cancellationToken)
    {
        var bus = await eventBusFactory.CreateEventBus(new EventBusConfig(), cancellationToken);
        await bus.Subscribe<ResetPasswordEvent>(NotificationEvents.GetOptions(NotificationEvents.RequestResetPassword),
            OnResetPasswordRequested, cancellationToken);
        await bus.Subscribe<ResetPasswordCompletedEvent>(NotificationEvents.GetOptions(NotificationEvents.ResetPasswordCompleted),
            OnResetPasswordCompleted, cancellationToken);
        await bus.SubscribeRpc<TestSmtpRpcEvent, RpcResponse>(NotificationEvents.GetOptions(NotificationEvents.TestSmtpConnection),
            TestSmtpConnection, cancellationToken);
        await bus.SubscribeRpc<TestTeamsConnectionEvent, TestTeamsConnectionRpcResponse>(
            NotificationEvents.GetOptions(NotificationEvents.TestTeamsConnection), TestTeamsConnection, cancellationToken);
        logger.LogInformation("Notification stand-in is listening for reset-password mails and connection tests.");
    }

    public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;

    private async Task OnResetPasswordRequested(ResetPasswordEvent message, CancellationToken cancellationToken)
    {
        var user = await userRepository.GetById(message.UserId, cancellationToken);
        if (user is null)
        {
            logger.LogWarning("Reset-password mail not sent: user {UserId} does not exist.", message.UserId);
            return;
        }

        var sender = await Sender(cancellationToken);
        logger.LogInformation(
            "Mail (not sent, stand-in) from {Sender} to {FullName} <{Email}>: \"Password reset requested\". " +
            "Hello {UserName}, use this reset token within one hour to choose a new password: {SecureToken}",
            sender, user.FullName, user.Email, user.UserName, message.SecureToken);
    }

    private async Task OnResetPasswordCompleted(ResetPasswordCompletedEvent message, CancellationToken cancellationToken)
    {
        var user = await userRepository.GetById(message.UserId, cancellationToken);
        if (user is null)
        {
            logger.LogWarning("Password-changed mail not sent: user {UserId} does not exist.", message.UserId);
            return;
        }

        var sender = await Sender(cancellationToken);
        logger.LogInformation(
            "Mail (not sent, stand-in) from {Sender} to {FullName} <{Email}>: \"Your password was changed\". " +
            "Hello {UserName}, the password of your account was reset. If this was not you, contact your administrator.",
            sender, user.FullName, user.Email, user.UserName);
    }

    private async Task<string> Sender(CancellationToken cancellationToken)
    {
        var smtp = await smtpRepository.GetSmtp(cancellationToken);
        return smtp is null
            ? "(no SMTP configured)"
            : $"{smtp.SenderName} <{smtp.SenderAddress}> via {smtp.Host}:{smtp.Port}{(smtp.IsEnabled ? "" : " (disabled)")}";
    }
}
