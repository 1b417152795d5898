/*
 * Converts source code lanes between the domain model and this DTO, mapping both halves with the
 * same action DTO converter.
 */
using System.Diagnostics.CodeAnalysis;

using Mddso.Common.Models;

using Jalridex.Mddso.Api.Dtos.Remediation;

namespace Jalridex.Mddso.Api.Dtos.Workflow;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
[Serializable]
public sealed record SourceCodeTwigsDto : TwigsDto<SourceCodeActionsDto, SourceCodeActionsDto>
{
    /// <summary>
    /// Both halves share one DTO type, so swapping Allowed and Blocked here would still compile.
    /// </summary>
    public SourceCodeLanes ToModel() => new(this.Allowed.ToModel(), this.Blocked.ToModel());

    public static SourceCodeTwigsDto FromModel(SourceCodeLanes model)
    {
        return new SourceCodeTwigsDto
        {
            Allowed = SourceCodeActionsDto.FromModel(model.Allowed),
            Blocked = SourceCodeActionsDto.FromModel(model.Blocked)
        };
    }
}
