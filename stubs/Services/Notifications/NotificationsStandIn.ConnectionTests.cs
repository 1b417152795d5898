// Stand-in for the platform's notification service, connection-test part: a real test mail through the
// SMTP server the gateway names (MailKit), and a real test card POSTed to the Teams webhook it names.
// Not the real service.
using System.Text;
using System.Text.Json;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus.common;
using MailKit.Net.Smtp;
using MailKit.Security;
using Mddso.Common.Events;
using Mddso.Common.Events.Teams;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using MimeKit;

namespace Jalridex.StandIn.Services.Notifications;

internal sealed partial class NotificationsStandIn
{
    private static readonly HttpClient TeamsClient = new() { Timeout = TimeSpan.FromSeconds(15) };

    /// <summary>
    /// Connects to the given SMTP server (with its socket option, certificate rule, HELO domain and,
    /// when a user name is set and the server offers authentication, its credentials) and sends a
    /// test mail to the recipient.
    /// </summary>
    private async Task<RpcResponse> TestSmtpConnection(TestSmtpRpcEvent message, CancellationToken cancellationToken)
    {
        var smtp = message.SmtpConfiguration;
        try
        {
            using var client = new SmtpClient { Timeout = 15000 };
            if (!string.IsNullOrWhiteSpace(smtp.Domain))
            {
                client.LocalDomain = smtp.Domain;
            }

            if (smtp.IgnoreCertWarnings)
            {
                client.ServerCertificateValidationCallback = (_, _, _, _) => true;
            }

            await client.ConnectAsync(smtp.Host, smtp.Port,
                Enum.Parse<SecureSocketOptions>(smtp.SecureSocketOption.ToString()), cancellationToken);
            // As mail clients do, credentials are given only to a server that offers authentication.
            if (!string.IsNullOrEmpty(smtp.UserName) && client.Capabilities.HasFlag(SmtpCapabilities.Authentication))
            {
                await client.AuthenticateAsync(smtp.UserName, Decrypt(smtp.Password), cancellationToken);
            }

            var mail = new MimeMessage { Subject = "SMTP configuration test" };
            mail.From.Add(new MailboxAddress(smtp.SenderName, smtp.SenderAddress));
            mail.To.Add(MailboxAddress.Parse(message.Recipient));
            mail.Body = new TextPart("plain")
            {
                Text = $"This test mail was sent through {smtp.Host}:{smtp.Port} to check the SMTP configuration."
            };
            await client.SendAsync(mail, cancellationToken);
            await client.DisconnectAsync(true, cancellationToken);
            logger.LogInformation("SMTP test mail sent to {Recipient} through {Host}:{Port}.", message.Recipient, smtp.Host, smtp.Port);
            return new RpcResponse { Result = RpcResponse.ResultType.Success, ResponseMessage = "Test mail sent." };
        }
        catch (Exception ex) when (ex is not OperationCanceledException || !cancellationToken.IsCancellationRequested)
        {
            logger.LogWarning("SMTP test through {Host}:{Port} failed: {Error}", smtp.Host, smtp.Port, ex.Message);
            return new RpcResponse { Result = RpcResponse.ResultType.Error, ResponseMessage = ex.Message };
        }
    }

    /// <summary>
    /// POSTs a test card to the (decrypted) webhook URL; the connection is valid when the webhook
    /// answers with a success status.
    /// </summary>
    private async Task<TestTeamsConnectionRpcResponse> TestTeamsConnection(TestTeamsConnectionEvent message,
        CancellationToken cancellationToken)
    {
        try
        {
            var action = message.TestType == TeamsConnectionTestTypes.Update ? "updated" : "added";
            var card = new Dictionary<string, object>
            {
                ["@type"] = "MessageCard",
                ["@context"] = "https://schema.org/extensions",
                ["summary"] = "Teams connection test",
                ["title"] = $"Teams connection \"{message.Name}\" {action}",
                ["text"] = $"Notifications of {message.ProductAddress} will be posted to this channel."
            };
            using var content = new StringContent(JsonSerializer.Serialize(card), Encoding.UTF8, "application/json");
            using var response = await TeamsClient.PostAsync(Decrypt(message.WebhookUrl), content, cancellationToken);
            var valid = response.IsSuccessStatusCode;
            logger.LogInformation("Teams test card for {Name}: webhook answered {Status}.", message.Name, (int)response.StatusCode);
            return new TestTeamsConnectionRpcResponse
            {
                Result = valid ? RpcResponse.ResultType.Success : RpcResponse.ResultType.Error,
                ResponseMessage = $"The webhook answered {(int)response.StatusCode}.",
                IsValid = valid
            };
        }
        catch (Exception ex) when (ex is not OperationCanceledException || !cancellationToken.IsCancellationRequested)
        {
            logger.LogWarning("Teams test for {Name} failed: {Error}", message.Name, ex.Message);
            return new TestTeamsConnectionRpcResponse { Result = RpcResponse.ResultType.Error, ResponseMessage = ex.Message };
        }
    }

    private string Decrypt(string? encrypted)
    {
        if (string.IsNullOrEmpty(encrypted))
        {
            return string.Empty;
        }

        using var scope = scopeFactory.CreateScope();
        return scope.ServiceProvider.GetRequiredService<IManagedAesFactory>().CreateManagedAes().DecryptUtf8FromBase64(encrypted);
    }
}
