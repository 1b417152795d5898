using jalridex.mdss.core.infrastructure;

namespace Jalridex.Mddso.Api.Integrations.DirectFile;

/// <summary>
/// Credentials of the built-in DirectFile storage, which holds uploaded files on the shared
/// staging volume: it needs no secret, so the message carries nothing beyond its type.
/// </summary>
[Serializable]
public sealed class DirectFileCredentialsMessage : CredentialsMessage
{
}
