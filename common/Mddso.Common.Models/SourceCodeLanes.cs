namespace Mddso.Common.Models;

/// <summary>
/// Actions for allowed and for blocked source-code items.
/// </summary>
public sealed record SourceCodeLanes(SourceCodeActions Allowed, SourceCodeActions Blocked);
