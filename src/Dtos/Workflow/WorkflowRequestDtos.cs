using Mapster;
using System.Diagnostics.CodeAnalysis;
using Jalridex.Mddso.Api.Dtos.Remediation;
using Jalridex.Mddso.Api.Exceptions;
using Mddso.Common.Models;

namespace Jalridex.Mddso.Api.Dtos.Workflow;

/// <summary>
/// DTO for adding a new workflow.
/// </summary>
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
public record AddWorkflowDto
{
    /// <summary>
    /// Gets or initializes the name of the workflow.
    /// </summary>
    public required string Name { get; init; }

    /// <summary>
    /// Gets or initializes the description of the workflow.
    /// </summary>
    public required string Description { get; init; }

    /// <summary>
    /// Gets or initializes the ID of the scan configuration associated with the workflow.
    /// </summary>
    public required string ScanConfigurationId { get; init; }

    /// <summary>
    /// Gets or initializes the definition for files that should be blocked from being uploaded or retrieved after a download.
    /// </summary>
    public required BlockedFileDefinitionDto BlockedFileDefinition { get; init; }

    /// <summary>
    /// Gets or initializes the remediations to perform on file nodes based on the file Scan Result.
    /// </summary>
    public required FileRemediationsDto FileRemediations { get; init; }

    /// <summary>
    /// Gets or initializes the criteria a file system item should be in order to be queued for scanning.
    /// </summary>
    public FileDiscoveryFilterConfiguration? FileDiscoveryFilterConfiguration { get; init; }

    /// <summary>
    /// Gets or initializes the selected remediations based on the source code and container analysis results.
    /// </summary>
    public IEnumerable<RemediationDto>? Remediations { get; init; }

    /// <summary>
    /// Gets or initializes the flag indicating if DMZ workflow would be chosen for transferring and stream files
    /// to suspicious network.
    /// </summary>
    public bool? CrossDomainTransfer { get; init; }
}

/// <summary>
/// Base class for remediations of file system nodes based on the file Scan Result.
/// </summary>
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
public abstract record FileActionsDto
{
    /// <summary>
    /// Gets or initializes whether the file or directory will not be removed from the source file share.
    /// </summary>
    public required bool Keep { get; init; }
}

/// <summary>
/// Remediation of a Source Code file system item based on the file Scan Result.
/// </summary>
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
public sealed record SourceCodeActionsDto : FileActionsDto
{
    /// <summary>
    /// Gets or initializes whether the source code file system item will not be outright deleted, but moved to a
    /// deleted records location under the file share.
    /// </summary>
    public required bool SoftDelete { get; init; }

    /// <summary>
    /// Converts the DTO to the corresponding model representation.
    /// </summary>
    /// <returns>An instance of the model representing the DTO data.</returns>
    public SourceCodeActions ToModel() => new(Keep, SoftDelete);

    /// <summary>
    /// Creates a new SourceCodeActionDto from the specified SourceCodeActions model.
    /// </summary>
    /// <param name="model">The model containing the source code actions.</param>
    /// <returns>A new instance of <see cref="SourceCodeActionsDto" /> initialized with the action values from the model.</returns>
    public static SourceCodeActionsDto FromModel(SourceCodeActions model) =>
        new()
        {
            Keep = model.Keep,
            SoftDelete = model.SoftDelete
        };
}

/// <summary>
/// Remediation of a Container/Compressed system item based on the file Scan Result.
/// </summary>
/// <exception cref="RemediationException">
/// Thrown by <see cref="ToModel"/> when the provided <see cref="Copy"/> remediation is not of type CopyRemediation.
/// </exception>
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
public sealed record ContainerAllowedActionsDto : FileActionsDto
{
    /// <summary>
    /// Gets or initializes the copy remediation to perform before keeping or removing the file.
    /// </summary>
    public required RemediationDto Copy { get; init; }

    /// <summary>
    /// Converts the DTO to the corresponding model representation.
    /// </summary>
    /// <returns>An instance of the model representing the DTO data.</returns>
    public ContainerAllowedActions ToModel() => new(Keep, ToCopyRemediation(Copy));


    /// <summary>
    /// Creates a new ContainerAllowedActionDto from the specified ContainerAllowedActions model.
    /// </summary>
    /// <param name="model">The model containing the container allowed actions.</param>
    /// <returns>A new instance of <see cref="ContainerAllowedActionsDto" /> initialized with the action values from the model.</returns>
    public static ContainerAllowedActionsDto FromModel(ContainerAllowedActions model) =>
        new()
        {
            Keep = model.Keep,
            Copy = model.Copy.ToRemediationDto()
        };

    //The Copy Remediation should be of type CopyRemediation.
    private static CopyRemediation ToCopyRemediation(RemediationDto dto) =>
        dto.ToRemediation() as CopyRemediation
        ?? throw new RemediationException($"Expected {nameof(CopyRemediation)} for {nameof(Copy)}, got '{dto.Type}'.");
}
