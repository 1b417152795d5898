namespace Mddso.Common.Models;

/// <summary>
/// Repeats on the given week days, every N weeks.
/// </summary>
public sealed class WeeklyRecurrenceDto
{
    public IList<DayOfWeek> DaysOfWeek { get; set; } = [];

    public int EveryNumberOfWeeks { get; set; }
}
