using System.Text.Json.Serialization;
using jalridex.mdss.eventbus.common;
using Mddso.Common.Models.Users;

namespace Mddso.Common.Events.Users;

/// <summary>
/// Asks user management for one page of users.
/// </summary>
[method: JsonConstructor]
[Serializable]
public sealed class GetUsersEvent() : EventBusInternalMessage
{
    public UsersQueryType Type { get; init; }
    public int? StartIndex { get; init; }
    public int? Count { get; init; }
    public string? SearchTerm { get; init; }
}
