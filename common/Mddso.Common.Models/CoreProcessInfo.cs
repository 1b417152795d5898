namespace Mddso.Common.Models;

/// <summary>
/// The outcome of the engine's workflow for the file ("process_info"). Result is "Allowed" or "Blocked";
/// BlockedReason names why (for example "Infected", "Sensitive Data Found", "Vulnerability Found").
/// </summary>
public class CoreProcessInfo
{
    public string? Result { get; set; }

    public string? BlockedReason { get; set; }

    public string? Profile { get; set; }

    public int? ProgressPercentage { get; set; }

    public List<string>? Verdicts { get; set; }
}
