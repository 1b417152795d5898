// Stand-in for the maker's core infrastructure library (jalridex.mdss.core.infrastructure).
// Kept in common/ (not stubs/Libraries) because it uses product types from Mddso.Common.Models
// (ProtocolType, VendorType), which would be a reference cycle from the library project.
using Mddso.Common.Models;

namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// Capabilities that depend on the storage vendor.
/// </summary>
public static class VendorTypeExtensions
{
    /// <summary>
    /// Real-time protection needs the vendor to push change events (webhooks) to the product.
    /// </summary>
    public static bool IsRtpEnabled(this VendorType vendorType) => vendorType is
        VendorType.GitHub or
        VendorType.GitLab or
        VendorType.Bitbucket or
        VendorType.AzureDevOps or
        VendorType.Jfrog or
        VendorType.Sonatype;
}
