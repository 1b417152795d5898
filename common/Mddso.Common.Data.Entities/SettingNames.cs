namespace Mddso.Common.Data.Entities;

/// <summary>
/// Names of the rows of the settings table.
/// </summary>
public static class SettingNames
{
    /// <summary>
    /// The database encryption key: Base64 of 32 random bytes (AES-256), written by the installer.
    /// </summary>
    public const string EncryptionKey = "EncryptionKey";

    /// <summary>
    /// The deployment type, a <c>DeploymentType</c> name such as "Cloud" or "OnPremise".
    /// </summary>
    public const string DeploymentType = "DeploymentType";
}
