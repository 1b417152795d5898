// Stand-in for the maker's licence-client library (jalridex.mdcs.license.client), a gRPC client of the licence server.
namespace jalridex.mdcs.license.client;

/// <summary>
/// Result of checking a licence (signature, product and expiry).
/// </summary>
public sealed class LicenseValidationDto
{
    public ValidationResultType ValidationResult { get; init; }

    public string? Message { get; init; }

    public enum ValidationResultType
    {
        Ok,
        NotActivated,
        Invalid,
        Expired,
    }
}
