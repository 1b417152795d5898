namespace Mddso.Common.Events.Discovery;

/// <summary>
/// What is known of a storage's credentials. AuthenticationTokenIsValid is null until checked.
/// </summary>
public sealed class StorageCredentialsInformation
{
    public bool? AuthenticationTokenIsValid { get; set; }
}
