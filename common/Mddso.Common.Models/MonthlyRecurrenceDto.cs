namespace Mddso.Common.Models;

/// <summary>
/// Repeats on day DayOfMonth (1 to 31) every N months (1 to 12).
/// </summary>
public sealed class MonthlyRecurrenceDto
{
    public int DayOfMonth { get; set; }

    public int EveryNumberOfMonths { get; set; }
}
