using jalridex.mdss.core.infrastructure;
using Mddso.Common.Models;

namespace Mddso.Common.Services.Interfaces.ServiceSpecific;

/// <summary>
/// Turns an account's credentials JSON into the credentials message of the storage's protocol.
/// </summary>
public interface ICredentialsDeserializer
{
    /// <summary>
    /// Null for blank JSON. Throws NotSupportedException when no message type is registered for the
    /// protocol, and JsonException for JSON that does not fit it.
    /// </summary>
    CredentialsMessage? Deserialize(ProtocolType protocolType, string? credentialsJson);
}
