/*
 * Checks an incoming SMTP DTO against a fixed set of rules. It gathers every failure into a single
 * ValidationResult rather than stopping at the first one. It checks the host, base URL, sender
 * address and sender name, and leaves port, domain and credentials unchecked.
 */
using System.Net;
using System.Text.RegularExpressions;
using Jalridex.Mddso.Api.Dtos.Settings;
using Jalridex.Mddso.Api.Mediator.Users.Helpers;
using Jalridex.Mddso.Api.Models;

namespace Jalridex.Mddso.Api.Mediator.Smtp.Helpers;

internal sealed partial class ValidateSmtpServerHelper : IValidateSmtpServerHelper
{
    private const string BaseUrlPattern = @"^https?:\/\/([a-zA-Z0-9\.-]+|\\blocalhost\\b)(:\d+)?(\/[^\s\/]+(\/[^\s\/]+)*)?\/?$";
    [GeneratedRegex(BaseUrlPattern)]
    private static partial Regex BaseUrlRegex();

    public ValidationResult Validate(SmtpDto smtp,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var validation = new ValidationResult();


        if (!IsValidHost(smtp.Host))
        {
            validation.Errors.Add("Host is not valid");
        }

        if (!IsValidBaseUrl(smtp.BaseUrl))
        {
            validation.Errors.Add("Base url is not valid");
        }

        // The empty check runs first, so a missing address produces only the "required" message
        // and never reaches the format check.
        if (string.IsNullOrEmpty(smtp.SenderAddress))
        {
            validation.Errors.Add("Sender Address is required.");
        }
        else if (!ValidateUserHelper.ValidateEmail(smtp.SenderAddress))
        {
            validation.Errors.Add("Sender Address is not valid");
        }

        if (string.IsNullOrEmpty(smtp.SenderName))
        {
            validation.Errors.Add("Sender Name is required.");
        }

        return validation;
    }

    private static bool IsValidHost(string? host)
    {
        return !string.IsNullOrWhiteSpace(host) && (IPAddress.TryParse(host, out _) || Uri.CheckHostName(host) != UriHostNameType.Unknown);
    }

    private static bool IsValidBaseUrl(string? baseUrl)
    {
        return !string.IsNullOrWhiteSpace(baseUrl) && BaseUrlRegex().Match(baseUrl).Success;
    }
}
