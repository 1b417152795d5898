using System.Diagnostics.CodeAnalysis;
using Mddso.Common.Models;
using Jalridex.Mddso.Api.Dtos.Remediation;
using Jalridex.Mddso.Api.Exceptions;

namespace Jalridex.Mddso.Api.Dtos.Workflow;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
public sealed record BinaryAllowedActionsDto : FileActionsDto
{
    /// <summary>
    /// Must describe a copy remediation; this is only checked when converting to the model.
    /// </summary>
    public required RemediationDto Copy { get; init; }

    // Model mapping is preferred in the Dto to facilitate unit testing and prevent DI initialization issues
    // such as Workflow -> BinaryAllowedActionsDto -> AutoMapperLazy -> *Mapper -> *Dto
    public BinaryAllowedActions ToModel() => new(Keep, ToCopyRemediation(Copy));

    public static BinaryAllowedActionsDto FromModel(BinaryAllowedActions model) => new()
    {
        Keep = model.Keep,
        Copy = model.Copy.ToRemediationDto(),
    };

    /// <summary>
    /// ToRemediation can return any remediation kind, so anything but a copy, including null,
    /// throws RemediationException naming the received Type.
    /// </summary>
    private static CopyRemediation ToCopyRemediation(RemediationDto dto) =>
        dto.ToRemediation() as CopyRemediation
        ?? throw new RemediationException($"Expected {nameof(CopyRemediation)} for {nameof(Copy)}, got '{dto.Type}'.");
}
