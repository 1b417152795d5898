using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.RpcResponses;

/// <summary>
/// Reply to ValidateCredentialsEvent with the credentials to use.
/// </summary>
[method: JsonConstructor]
[Serializable]
public sealed class ValidateCredentialsRpcResponse() : RpcResponse
{
    public string? Credentials { get; init; }
}
