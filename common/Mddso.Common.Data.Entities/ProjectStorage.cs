namespace Mddso.Common.Data.Entities;

/// <summary>
/// Links a storage (service) to a project.
/// </summary>
public class ProjectStorage
{
    public string ProjectId { get; set; } = string.Empty;

    public string StorageId { get; set; } = string.Empty;
}
