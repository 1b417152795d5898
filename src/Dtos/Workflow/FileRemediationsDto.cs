/*
 * Groups the allowed and blocked action sets for each file kind (source code, container, binary),
 * all of them required.
 */
using System.Diagnostics.CodeAnalysis;

namespace Jalridex.Mddso.Api.Dtos.Workflow;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
public sealed record FileRemediationsDto
{
    public required SourceCodeTwigsDto SourceCode { get; init; }
    public required ContainerTwigsDto Container { get; init; }
    public required BinaryTwigsDto Binary { get; init; }
}
