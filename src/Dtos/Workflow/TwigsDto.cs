/*
 * Generic base that pairs the allowed and blocked action sets of one file kind. Both type
 * arguments must derive from FileActionsDto, so each side carries Keep.
 */
using System.Diagnostics.CodeAnalysis;
using Mddso.Common.Models;
using Jalridex.Mddso.Api.Dtos.Remediation;
using Jalridex.Mddso.Api.Exceptions;

namespace Jalridex.Mddso.Api.Dtos.Workflow;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
public abstract record TwigsDto<TAllowed, TBlocked>
    where TAllowed : FileActionsDto
    where TBlocked : FileActionsDto
{
    public required TAllowed Allowed { get; init; }
    public required TBlocked Blocked { get; init; }
}
