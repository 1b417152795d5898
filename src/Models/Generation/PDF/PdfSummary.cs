using Mddso.Common.Models;

namespace Jalridex.Mddso.Api.Models.Generation.PDF;

/// <summary>
/// The summary block of a PDF report: what was scanned, with which workflow, and what was found.
/// </summary>
public sealed class PdfSummary
{
    public string? ConnectionName { get; init; }

    public string? RepositoryName { get; init; }

    public string? RepositoryReference { get; init; }

    public ProtocolType ProtocolType { get; init; }

    public required string ThreatsMessage { get; init; }

    public required string SecretsMessage { get; init; }

    public required VulnerabilityIssues VulnerabilityIssues { get; init; }

    public string? TriggerEvent { get; init; }

    public string? WorkflowUsed { get; init; }

    /// <summary>
    /// Names of the enabled remediations of the workflow.
    /// </summary>
    public List<string> Remediations { get; init; } = [];

    /// <summary>
    /// What one scanned item is called in the tables: "File" or "Layer".
    /// </summary>
    public required string ItemPrefix { get; init; }

    /// <summary>
    /// <see cref="ItemPrefix"/> in the plural, e.g. "Files".
    /// </summary>
    public string ItemPrefixPlural => ItemPrefix + "s";

    public string? Metadata { get; init; }

    public DateTime ScannedOn { get; init; }

    public string? SbomAuthor { get; init; }

    public string? SbomAuthorTool { get; init; }

    public string? SbomTimestamp { get; init; }

    /// <summary>
    /// The file the SBOM report is about; null for a whole-scan report.
    /// </summary>
    public string? ScannedFileName { get; init; }
}
