namespace Mddso.Common.Models;

/// <summary>
/// One DLP match: the matched text with some context and where it is ("Line N, Character M").
/// Line, Column and RedactionStatus are derived by the API from Location and TryRedact.
/// </summary>
public class HitEntry
{
    public string? Hit { get; set; }

    public string? Before { get; set; }

    public string? After { get; set; }

    public string? Location { get; set; }

    public int? Severity { get; set; }

    public int? Certainty { get; set; }

    public bool? IsRedacted { get; set; }

    public bool? TryRedact { get; set; }

    public int? Line { get; set; }

    public int? Column { get; set; }

    public RedactionStatus? RedactionStatus { get; set; }
}
