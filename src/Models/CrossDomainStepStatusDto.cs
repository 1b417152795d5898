/*
 * Immutable pairing of one cross-domain step with its status value.
 */
using Mddso.Common.Data.Entities;

namespace Jalridex.Mddso.Api.Models;

public record CrossDomainStepStatusDto
{
    public required CrossDomainLogStep Step { get; init; }
    public required CrossDomainLogStatus Status { get; init; }
}
