/*
 * Carries the outcome of a licence activation as a result kind paired with a message, both of
 * which must be set when the record is created.
 */
using System.Diagnostics.CodeAnalysis;

namespace Jalridex.Mddso.Api.Models.Licensing;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
[Serializable]
public sealed record ActivationResultDto
{
    public enum ResultType
    {
        Success,
        FailedToActivate,
    }

    public required ResultType Result { get; init; }
    public required string ResponseMessage { get; init; }
}
