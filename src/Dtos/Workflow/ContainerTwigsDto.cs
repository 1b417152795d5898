/*
 * Converts container lanes between the domain model and this DTO by mapping the allowed and
 * blocked halves through their own action DTO converters.
 */
using System.Diagnostics.CodeAnalysis;

using Mddso.Common.Models;

using Jalridex.Mddso.Api.Dtos.Remediation;

namespace Jalridex.Mddso.Api.Dtos.Workflow;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
[Serializable]
public sealed record ContainerTwigsDto : TwigsDto<ContainerAllowedActionsDto, ContainerBlockedActionsDto>
{
    /// <summary>
    /// The allowed half goes first and the blocked half second, matching the argument order of the
    /// lanes constructor.
    /// </summary>
    public ContainerLanes ToModel() => new(this.Allowed.ToModel(), this.Blocked.ToModel());

    public static ContainerTwigsDto FromModel(ContainerLanes model)
    {
        return new ContainerTwigsDto
        {
            Allowed = ContainerAllowedActionsDto.FromModel(model.Allowed),
            Blocked = ContainerBlockedActionsDto.FromModel(model.Blocked)
        };
    }
}
