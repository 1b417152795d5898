/*
 * Converts binary lanes between the domain model and this DTO by mapping the allowed and blocked
 * halves through their own action DTO converters.
 */
using System.Diagnostics.CodeAnalysis;

using Mddso.Common.Models;

using Jalridex.Mddso.Api.Dtos.Remediation;

namespace Jalridex.Mddso.Api.Dtos.Workflow;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
[Serializable]
public sealed record BinaryTwigsDto : TwigsDto<BinaryAllowedActionsDto, BinaryBlockedActionsDto>
{
    /// <summary>
    /// Passes the allowed half first and the blocked half second, so the order must match the lanes
    /// constructor.
    /// </summary>
    public BinaryLanes ToModel() => new(this.Allowed.ToModel(), this.Blocked.ToModel());

    public static BinaryTwigsDto FromModel(BinaryLanes model)
    {
        return new BinaryTwigsDto
        {
            Allowed = BinaryAllowedActionsDto.FromModel(model.Allowed),
            Blocked = BinaryBlockedActionsDto.FromModel(model.Blocked)
        };
    }
}
