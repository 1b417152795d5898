namespace Mddso.Common.Data.Entities;

/// <summary>
/// A named group of workflows and storages (table "projects", links in "project_workflows" and
/// "project_storages").
/// </summary>
public class Project
{
    public string Id { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;

    public DateTime LastUpdated { get; set; } = DateTime.UtcNow;

    public ICollection<ProjectWorkflow> ProjectWorkflows { get; set; } = new List<ProjectWorkflow>();

    public ICollection<ProjectStorage> ProjectStorages { get; set; } = new List<ProjectStorage>();
}
