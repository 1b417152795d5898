/*
 * Request messages for user operations, all extending EventBusInternalMessage; create, delete and
 * update requests carry a CurrentUserId alongside their parameters, while registration carries
 * none.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.eventbus.common;
using Jalridex.Mddso.Api.Dtos.Users;
using Jalridex.Mddso.Api.Models.Users;

namespace Jalridex.Mddso.Api.EventBus.Events.User;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
sealed internal class GetUserQueryRpcEvent : EventBusInternalMessage
{
    /// <summary>
    /// Input is optional but QueryToCall is required, so each request names a query even when it
    /// carries no argument.
    /// </summary>
    public string? Input { get; init; }
    public required UserQueryToCall QueryToCall { get; init; }
}


[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
sealed internal class RegisterUserEvent : EventBusInternalMessage
{
    public required RegisterUserParameters RegisterParameters { get; init; }
}


[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
sealed internal class CreateUserEvent : EventBusInternalMessage
{
    public required CreateUserParameters CreateParameters { get; init; }
    public required string CurrentUserId { get; init; }
}


[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
sealed internal class DeleteUserEvent : EventBusInternalMessage
{
    /// <summary>
    /// The target id and CurrentUserId are separate fields, so the two can name different users or
    /// the same one.
    /// </summary>
    public required string ToDeleteUserId { get; init; }
    public required string CurrentUserId { get; init; }
}


[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
sealed internal class UpdateUserEvent : EventBusInternalMessage
{
    public required string CurrentUserId { get; init; }
    public required UpdateUserParameters UpdateParameters { get; init; }
    /// <summary>
    /// UpdateType travels with the parameters as a required field, so no update request can omit
    /// it.
    /// </summary>
    public required UpdateType UpdateType { get; init; }
}
