using System.Net;
using System.Text.RegularExpressions;
using Jalridex.Mddso.Api.Mediator.Users.Helpers;

namespace Jalridex.Mddso.Api.Mediator.Smtp.Helpers;

/// <summary>
/// Checks a stored SMTP configuration (after a patch was merged into it) with the same rules as
/// <see cref="ValidateSmtpServerHelper"/> applies to a new one, plus the port range.
/// </summary>
internal static partial class SmtpHelper
{
    private const string BaseUrlPattern = @"^https?:\/\/([a-zA-Z0-9\.-]+|\\blocalhost\\b)(:\d+)?(\/[^\s\/]+(\/[^\s\/]+)*)?\/?$";

    /// <summary>
    /// Null when the configuration is valid; otherwise every problem found, joined with "; ".
    /// </summary>
    public static string? ValidateSmtp(global::Mddso.Common.Data.Entities.Smtp smtp)
    {
        ArgumentNullException.ThrowIfNull(smtp);
        var errors = new List<string>();

        if (string.IsNullOrWhiteSpace(smtp.Host)
            || (!IPAddress.TryParse(smtp.Host, out _) && Uri.CheckHostName(smtp.Host) == UriHostNameType.Unknown))
        {
            errors.Add("Host is not valid");
        }

        if (smtp.Port is < IPEndPoint.MinPort + 1 or > IPEndPoint.MaxPort)
        {
            errors.Add("Port is not valid");
        }

        if (string.IsNullOrWhiteSpace(smtp.BaseUrl) || !BaseUrlRegex().IsMatch(smtp.BaseUrl))
        {
            errors.Add("Base url is not valid");
        }

        if (string.IsNullOrEmpty(smtp.SenderAddress))
        {
            errors.Add("Sender Address is required.");
        }
        else if (!ValidateUserHelper.ValidateEmail(smtp.SenderAddress))
        {
            errors.Add("Sender Address is not valid");
        }

        if (string.IsNullOrEmpty(smtp.SenderName))
        {
            errors.Add("Sender Name is required.");
        }

        return errors.Count == 0 ? null : string.Join("; ", errors);
    }

    [GeneratedRegex(BaseUrlPattern)]
    private static partial Regex BaseUrlRegex();
}
