// Stand-in for the maker's licence-client library (jalridex.mdcs.license.client), a gRPC client of the licence server.
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.license.client;

/// <summary>
/// Deactivates the installed licence.
/// </summary>
public sealed class DeactivationRequest
{
    public UserInfo? UserInfo { get; set; }
}
