namespace Mddso.Common.Models;

/// <summary>
/// A schedule's recurrence as the client sends it: the type, and only the recurrence object that
/// matches it (the others stay null).
/// </summary>
public sealed class RecurrencePatternNullable
{
    public RecurrencePatternType Type { get; set; }

    public HourlyRecurrenceDto? HourlyRecurrence { get; set; }

    public DailyRecurrenceDto? DailyRecurrence { get; set; }

    public WeeklyRecurrenceDto? WeeklyRecurrence { get; set; }

    public MonthlyRecurrenceDto? MonthlyRecurrence { get; set; }
}
