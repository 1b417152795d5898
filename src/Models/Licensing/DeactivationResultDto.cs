/*
 * Reports a licence deactivation outcome as a required result kind and a required message; the
 * kinds separate a malformed deployment id and a missing licence from other failures.
 */
using System.Diagnostics.CodeAnalysis;

namespace Jalridex.Mddso.Api.Models.Licensing;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
[Serializable]
public sealed record DeactivationResultDto
{
    public enum ResultType
    {
        Success,
        FailedToDeactivate,
        FailedToDeactivateDeploymentIdMalformed,
        NotFound,
    }

    public required ResultType Result { get; init; }
    public required string ResponseMessage { get; init; }
}
