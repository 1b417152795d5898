// Stand-in for the maker's jalridex.mdss.core.infrastructure.SecureSocketOption (minimal version written by data1;
// the owner of this namespace may replace it). Names follow MailKit's SecureSocketOptions.
namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// How an SMTP connection is secured.
/// </summary>
public enum SecureSocketOption
{
    None = 0,
    Auto = 1,
    SslOnConnect = 2,
    StartTls = 3,
    StartTlsWhenAvailable = 4
}
