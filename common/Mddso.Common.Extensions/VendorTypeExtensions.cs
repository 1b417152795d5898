using Mddso.Common.Models;

namespace Mddso.Common.Extensions;

/// <summary>
/// Vendor helpers.
/// </summary>
public static class VendorTypeExtensions
{
    /// <summary>
    /// Whether the vendor can notify changes (webhooks), which real-time scanning needs.
    /// </summary>
    public static bool IsRtpEnabled(this VendorType vendorType) => vendorType is
        VendorType.GitHub or VendorType.GitLab or VendorType.Bitbucket or VendorType.AzureDevOps or VendorType.Jfrog;
}
