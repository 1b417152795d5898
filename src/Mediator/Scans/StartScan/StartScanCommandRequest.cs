using MediatR;
using Mddso.Common.Models;
using Jalridex.Mddso.Api.Dtos.Scan.Type;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.Mediator.Scans.StartScan;

/// <summary>
/// Represents a request to start a Scan.
/// </summary>
public sealed class StartScanCommandRequest : IRequest<StartScanCommandResponse>
{
    /// <summary>
    /// Gets the identifier of the service.
    /// </summary>
    public required string StorageId { get; init; }

    /// <summary>
    /// Gets the name of the service (e.g. the helm service instance name).
    /// </summary>
    public string? StorageName { get; init; }

    /// <summary>
    /// Gets the type of the scan (Manual or Scheduled).
    /// </summary>
    public required ScanTypeDto ScanType { get; init; }
    /// <summary>
    /// Gets the scan priority for all scan requests being handled.
    /// </summary>
    public MessagePriority? Priority { get; init; }
    /// <summary>
    /// Gets the name of the scan request.
    /// </summary>
    public string? Name { get; init; }
    /// <summary>
    /// Gets or sets the selected workflow policy ID for scanning references.
    /// </summary>
    /// <remarks>
    /// This property specifies the workflow policy ID that identifies the Workflow to be applied when scanning repositories.
    /// </remarks>
    public required string WorkflowId { get; init; }

    /// <summary>
    /// Gets the workflow nameto be used as a fallback name if a named Workflow policy matching the WorkflowId cannot be found.
    /// </summary>
    public string? WorkflowName { get; set; }

    /// <summary>
    /// Gets the identifier of the repository.
    /// </summary>
    public required string RepositoryId { get; init; }

    /// <summary>
    /// Gets the name of the repository.
    /// </summary>
    public string? RepositoryName { get; init; }

    /// <summary>
    /// Gets the protocol type of repository i.e. OCI or Git.
    /// </summary>
    public ProtocolType? ProtocolType { get; init; }

    /// <summary>
    /// Gets the list of reference names to be scanned.
    /// </summary>
    public required IEnumerable<string> RepositoryReference { get; init; }

    /// <summary>
    /// Gets the organization.
    /// </summary>
    public string? Organization { get; init; }

    /// <summary>
    /// Gets the connection string for the repository.
    /// </summary>
    public string? Connection { get; init; }

    /// <summary>
    /// Gets the package type for the repository.
    /// </summary>
    public string? PackageType { get; init; }

    /// <summary>
    /// Gets the user information.
    /// </summary>
    public UserInfo? UserInfo { get; init; }

    /// <summary>
    /// Gets the repository type of artifactory i.e. Local, Remote and Virtual.
    /// </summary>
    public string? RepositoryType { get; init; }

    /// <summary>
    /// Gets the target directory path provided by the user for scanning.
    /// </summary>
    public string? ScanTargetPath { get; init; }

    /// <summary>
    /// Returns the additional properties of the request.
    /// These additional properties are mainly for pulication to event bus.
    /// </summary>
    public global::Mddso.Common.Data.Projections.AdditionalProperties AdditionalProperties => new global::Mddso.Common.Data.Projections.AdditionalProperties
    {
        // This is rebuilt on every read, so it reflects the current WorkflowName, which the
        // handler may have filled in after construction.
        RepositoryId = RepositoryId,
        ProtocolType = ProtocolType?.ToString(),
        RepositoryName = RepositoryName,
        ServiceName = StorageName,
        RepositoryReference = string.Join(",", RepositoryReference),
        Connection = Connection,
        Organization = Organization,
        PackageType = PackageType,
        WorkflowId = WorkflowId,
        RepositoryType = RepositoryType,
        WorkflowName = WorkflowName,
        ScanTargetPath = ScanTargetPath
    };
}
