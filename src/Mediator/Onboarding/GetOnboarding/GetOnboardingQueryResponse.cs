namespace Jalridex.Mddso.Api.Mediator.Onboarding.GetOnboarding;

/// <summary>
/// Represents the response from a get onboarding configuration request.
/// </summary>
public class GetOnboardingQueryResponse : HandlerResponse
{
    /// <summary>
    /// Gets or sets a value indicating whether at least one user is configured in the system.
    /// </summary>
    public bool HasUserConfigured { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether at least one license is configured in the system.
    /// </summary>
    public bool HasLicenseConfigured { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether at least one scan instance is configured in the system.
    /// </summary>
    public bool HasScanInstanceConfigured { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether at least one connection is configured in the system.
    /// </summary>
    public bool HasConnectionConfigured { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the deployment type is cloud.
    /// </summary>
    public bool IsCloudType { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the user has agreed to the EULA.
    /// </summary>
    public bool IsEulaAgreed { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the onboarding process is complete.
    /// </summary>
    public bool IsOnboardingDone { get; set; }
}
