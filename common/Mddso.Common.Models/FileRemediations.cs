namespace Mddso.Common.Models;

/// <summary>
/// What happens to a file after its scan, by kind of file (source code, container/compressed,
/// binary) and by verdict (allowed or blocked).
/// </summary>
public sealed record FileRemediations(SourceCodeLanes SourceCode, ContainerLanes Container, BinaryLanes Binary)
{
    /// <summary>
    /// Keep every file and take no other action.
    /// </summary>
    public static FileRemediations Default => new(
        new SourceCodeLanes(new SourceCodeActions(true, false), new SourceCodeActions(true, false)),
        new ContainerLanes(new ContainerAllowedActions(true, new CopyRemediation()), new ContainerBlockedActions(true, new CopyRemediation())),
        new BinaryLanes(new BinaryAllowedActions(true, new CopyRemediation()),
            new BinaryBlockedActions(true, new CopyRemediation(), new PackageDeleteRemediation())));
}
