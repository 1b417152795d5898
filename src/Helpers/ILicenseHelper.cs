using Jalridex.Mddso.Api.Models.Licensing;

namespace Jalridex.Mddso.Api.Helpers;

/// <summary>
/// Interface for license helper to mask license.
/// </summary>
public interface ILicenseHelper
{
    /// <summary>
    /// Masked license.
    /// </summary>
    public GetLicenseResultDto MaskLicense(GetLicenseResultDto result);
}
