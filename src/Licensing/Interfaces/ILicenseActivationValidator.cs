namespace Jalridex.Mddso.Api.Licensing.Interfaces;

/// <summary>
/// Interface for license activation validators.
/// </summary>
public interface ILicenseActivationValidator
{
    /// <summary>
    /// Validates the license after activation.
    /// </summary>
    /// <param name="userInfo">User who issued the activation command.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>True if validation is successful, false otherwise.</returns>
    Task<bool> ValidateLicenseAfterActivation(UserInfo userInfo, 
        CancellationToken cancellationToken);
    
    /// <summary>
    /// Extracts the maximum number of developers allowed from the license content.
    /// </summary>
    int ExtractMaxDevelopers(string licenseContent);
}
