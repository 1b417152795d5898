// Stand-in for the maker's licence-client library (jalridex.mdcs.license.client), a gRPC client of the licence server.
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.license.client;

/// <summary>
/// Activates the product offline with the content of a licence file.
/// </summary>
public sealed class OfflineActivationRequest
{
    public string LicenseContent { get; set; } = string.Empty;

    public UserInfo? UserInfo { get; set; }
}
