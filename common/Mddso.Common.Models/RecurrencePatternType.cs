namespace Mddso.Common.Models;

/// <summary>
/// How often a scheduled scan repeats.
/// </summary>
public enum RecurrencePatternType
{
    Once,
    Hourly,
    Daily,
    Weekly,
    Monthly,
    Custom,
}
