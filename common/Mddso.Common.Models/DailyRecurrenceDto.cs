namespace Mddso.Common.Models;

/// <summary>
/// Repeats every N days.
/// </summary>
public sealed class DailyRecurrenceDto
{
    public int EveryNumberOfDays { get; set; }
}
