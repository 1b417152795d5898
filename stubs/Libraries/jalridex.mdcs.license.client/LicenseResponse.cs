// Stand-in for the maker's licence-client library (jalridex.mdcs.license.client), a gRPC client of the licence server.
namespace jalridex.mdcs.license.client;

/// <summary>
/// The installed licence; both fields are empty when no licence is installed.
/// </summary>
public sealed class LicenseResponse
{
    public string ActivationKey { get; set; } = string.Empty;

    public string LicenseContent { get; set; } = string.Empty;
}
