namespace Mddso.Common.Models;

/// <summary>
/// Whether the engine managed to redact a DLP hit it was asked to redact.
/// </summary>
public enum RedactionStatus
{
    Success,
    Failed,
}
