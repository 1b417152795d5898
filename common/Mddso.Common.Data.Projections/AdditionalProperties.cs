namespace Mddso.Common.Data.Projections;

/// <summary>
/// The scan's extension properties: where the scanned content comes from and which workflow ran it.
/// Stored as JSON in scans."AdditionalProperties" and sent as a JSON string on the event bus.
/// </summary>
public class AdditionalProperties
{
    public string? ProtocolType { get; set; }

    public string? RepositoryId { get; set; }

    public string? RepositoryName { get; set; }

    public string? RepositoryReference { get; set; }

    public string? RepositoryRevision { get; set; }

    public string? RepositoryType { get; set; }

    public string? ServiceName { get; set; }

    public string? Connection { get; set; }

    public string? Organization { get; set; }

    public string? PackageType { get; set; }

    public string? WorkflowId { get; set; }

    public string? WorkflowName { get; set; }

    public string? ScanTargetPath { get; set; }

    public string? FolderPath { get; set; }

    public string? Metadata { get; set; }

    /// <summary>
    /// The cross-domain transmission that carries this scan's content, when its workflow transfers
    /// across domains.
    /// </summary>
    public string? TransmissionId { get; set; }
}
