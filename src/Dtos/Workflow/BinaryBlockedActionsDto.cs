/*
 * Converts blocked-binary actions between this API shape and the BinaryBlockedActions model.
 * ToModel turns each RemediationDto into a remediation and requires the exact subtype for its
 * slot, throwing RemediationException otherwise. FromModel maps back with ToRemediationDto. Keep,
 * inherited from FileActionsDto, passes through unchanged in both directions.
 */
using System.Diagnostics.CodeAnalysis;
using Mddso.Common.Models;
using Jalridex.Mddso.Api.Dtos.Remediation;
using Jalridex.Mddso.Api.Exceptions;

namespace Jalridex.Mddso.Api.Dtos.Workflow;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
public sealed record BinaryBlockedActionsDto : FileActionsDto
{
    public required RemediationDto Copy { get; init; }
    public required RemediationDto PackageDelete { get; init; }

    // Model mapping is preferred in the Dto to facilitate unit testing and prevent DI initialization issues
    // such as Workflow -> BinaryBlockedActionsDto -> AutoMapperLazy -> *Mapper -> *Dto
    public BinaryBlockedActions ToModel() => new(Keep, ToCopyRemediation(Copy), ToPackageDeleteRemediation(PackageDelete));

    public static BinaryBlockedActionsDto FromModel(BinaryBlockedActions model) => new()
    {
        Keep = model.Keep,
        Copy = model.Copy.ToRemediationDto(),
        PackageDelete = model.PackageDelete.ToRemediationDto(),
    };

    /// <summary>
    /// The as-cast gives null for any other result, so a mismatched dto fails with the received
    /// Type named instead of carrying null into the model.
    /// </summary>
    private static CopyRemediation ToCopyRemediation(RemediationDto dto) =>
        dto.ToRemediation() as CopyRemediation
        ?? throw new RemediationException($"Expected {nameof(CopyRemediation)} for {nameof(Copy)}, got '{dto.Type}'.");

    private static PackageDeleteRemediation ToPackageDeleteRemediation(RemediationDto dto) =>
        dto.ToRemediation() as PackageDeleteRemediation
        ?? throw new RemediationException($"Expected {nameof(PackageDeleteRemediation)} for {nameof(PackageDelete)}, got '{dto.Type}'.");
}
