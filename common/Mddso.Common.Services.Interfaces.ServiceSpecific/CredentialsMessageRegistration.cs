using Mddso.Common.Models;

namespace Mddso.Common.Services.Interfaces.ServiceSpecific;

/// <summary>
/// Which credentials message type a protocol's credentials JSON is read into.
/// </summary>
public sealed record CredentialsMessageRegistration(ProtocolType ProtocolType, Type MessageType);
