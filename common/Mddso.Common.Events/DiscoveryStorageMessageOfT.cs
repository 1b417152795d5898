using jalridex.mdss.core.infrastructure;

namespace Mddso.Common.Events;

/// <summary>
/// A discovery storage message with credentials of a known type.
/// </summary>
[Serializable]
public class DiscoveryStorageMessage<T> : DiscoveryStorageMessage where T : CredentialsMessage
{
    public T? Credentials { get; init; }
}
