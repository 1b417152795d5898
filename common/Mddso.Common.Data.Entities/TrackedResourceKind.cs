namespace Mddso.Common.Data.Entities;

/// <summary>
/// Whether a tracked resource is a single file or a folder removed with its content.
/// </summary>
public enum TrackedResourceKind
{
    File = 0,
    Folder = 1
}
