using jalridex.mdss.core.infrastructure;

namespace Mddso.Common.Logging;

/// <summary>
/// Audit entry kinds for licence operations.
/// </summary>
public static class CustomLogs
{
    public const LogType LicenseActivationWeb = LogType.LicenseActivationWeb;

    public const LogType LicenseActivationForm = LogType.LicenseActivationForm;

    public const LogType LicenseDeactivation = LogType.LicenseDeactivation;
}
