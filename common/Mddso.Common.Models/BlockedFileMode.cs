namespace Mddso.Common.Models;

/// <summary>
/// How blocked files are decided for a workflow.
/// </summary>
public enum BlockedFileMode
{
    None,
    Strict,
    Configurable,
}
