namespace Mddso.Common.Models;

/// <summary>
/// Repeats every N hours (1 to 24).
/// </summary>
public sealed class HourlyRecurrenceDto
{
    public int EveryNumberOfHours { get; set; }
}
