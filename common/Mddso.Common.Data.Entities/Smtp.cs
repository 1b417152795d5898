using jalridex.mdss.core.infrastructure;

namespace Mddso.Common.Data.Entities;

/// <summary>
/// The SMTP server configuration (table <c>smtp</c>, one row). Password holds the AES-encrypted
/// Base64 text (IManagedAesFactory) or an empty string.
/// </summary>
public class Smtp
{
    public string Id { get; set; } = Guid.NewGuid().ToString();

    public string Host { get; set; } = string.Empty;

    public int Port { get; set; }

    public string SenderAddress { get; set; } = string.Empty;

    public string SenderName { get; set; } = string.Empty;

    public string? Domain { get; set; }

    public string? BaseUrl { get; set; }

    public string? UserName { get; set; }

    public string? Password { get; set; }

    public SecureSocketOption SecureSocketOption { get; set; }

    public bool IgnoreCertWarnings { get; set; }

    public bool IsEnabled { get; set; }
}
