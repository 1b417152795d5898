// Stand-in for the maker's licence-client library (jalridex.mdcs.license.client), a gRPC client of the licence server.
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.license.client;

/// <summary>
/// Activates the product online with an activation key.
/// </summary>
public sealed class OnlineActivationRequest
{
    public string ActivationKey { get; set; } = string.Empty;

    public UserInfo? UserInfo { get; set; }
}
