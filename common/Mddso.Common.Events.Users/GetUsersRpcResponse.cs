/*
 * Returns one page of users to the sender of a GetUsersEvent.
 */
using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;

namespace Mddso.Common.Events.Users;

/// <summary>
/// Reply to GetUsersEvent.
/// </summary>
[method: JsonConstructor]
[Serializable]
public sealed class GetUsersRpcResponse() : RpcResponse
{
    /// <summary>
    /// UserEntries may be null, and TotalCount is set separately rather than counted from it.
    /// </summary>
    public IEnumerable<UserEntry>? UserEntries { get; init; }
    public int TotalCount { get; init; }
}
