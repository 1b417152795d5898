/*
 * Reply types for user RPC calls, each extending RpcResponse with a nullable UserComposite result
 * or, for the query reply, extra flags.
 */
using System.Diagnostics.CodeAnalysis;
using Mddso.Common.Data.Composites;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.EventBus.Events.User.RpcResponses;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
sealed internal class GetUserQueryRpcResponse : RpcResponse
{
    public UserComposite? User { get; init; }
    /// <summary>
    /// Nullable bools give three states, so a reply can leave either flag unset rather than
    /// reporting false.
    /// </summary>
    public bool? IsOnlyLocalAdmin { get; init; }
    public bool? IsAnyUserInDb { get; init; }
}


[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
sealed internal class RegisterUserResponse : RpcResponse
{
    public UserComposite? RegisteredUser { get; init; }
}


[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
sealed internal class CreateUserResponse : RpcResponse
{
    public UserComposite? CreatedUser { get; init; }
}


[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
sealed internal class DeleteUserRpcResponse : RpcResponse
{
    /// <summary>
    /// The delete reply returns the removed user under RemovedUser; each reply names its user
    /// property differently, so a handler must read the one matching its reply type.
    /// </summary>
    public UserComposite? RemovedUser { get; init; }
}


[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
sealed internal class UpdateUserResponse : RpcResponse
{
    public UserComposite? UpdatedUser { get; init; }
}
