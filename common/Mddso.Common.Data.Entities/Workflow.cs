using Mddso.Common.Constants;
using Mddso.Common.Models;

namespace Mddso.Common.Data.Entities;

/// <summary>
/// A workflow: the scan configuration a scan runs with and what is done with its results (table
/// "workflows"; remediation settings are JSON columns). Deleted workflows are kept, flagged.
/// </summary>
public class Workflow
{
    public string Id { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    public string Description { get; set; } = string.Empty;

    public string UserId { get; set; } = string.Empty;

    public string ScanConfigurationId { get; set; } = string.Empty;

    public IEnumerable<Remediation> Remediations { get; set; } = [];

    public bool Deleted { get; set; }

    public FileDiscoveryFilterConfiguration? FileDiscoveryFilterConfiguration { get; set; }

    public bool CrossDomainTransfer { get; set; }

    public BlockedFileDefinition BlockedFileDefinition { get; set; } = BlockedFileDefinition.Strict;

    public FileRemediations FileRemediations { get; set; } = FileRemediations.Default;

    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;

    public DateTime LastUpdated { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// The built-in default workflow (id <see cref="WorkflowConstants.DefaultWorkflowId"/>): strict
    /// blocking, keep every file, no remediations. Not stored.
    /// </summary>
    public static Workflow CreateDefaultWorkflow(string scanConfigurationId = "") =>
        new()
        {
            Id = WorkflowConstants.DefaultWorkflowId,
            Name = WorkflowConstants.DefaultWorkflowName,
            Description = "Built-in workflow used when a scan names none.",
            ScanConfigurationId = scanConfigurationId,
            Remediations = [],
            BlockedFileDefinition = BlockedFileDefinition.Strict,
            FileRemediations = FileRemediations.Default
        };
}
