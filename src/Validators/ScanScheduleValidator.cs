/*
 * Checks a scan schedule's recurrence pattern and returns whether it can be accepted.
 * ValidateSchedule dispatches on the pattern type to one helper per recurring type. Each helper
 * logs an error for each problem it finds and returns false rather than throwing. A null pattern,
 * a Once pattern and any type without a case are accepted as is, so only Hourly, Daily, Weekly and
 * Monthly have their details checked.
 */
using Mddso.Common.Data.Entities;
using Mddso.Common.Models;
using jalridex.mdss.core.infrastructure;

namespace Jalridex.Mddso.Api.Validators;

internal sealed class ScanScheduleValidator : IScanScheduleValidator
{
    private readonly ILogger<ScanScheduleValidator> logger;
    public ScanScheduleValidator(ILogger<ScanScheduleValidator> logger)
    {
        this.logger = logger;
    }


    public bool ValidateSchedule(RecurrencePatternNullable recurrencePattern)
    {
        // Having no schedule at all counts as valid, and true is returned without logging.
        if (recurrencePattern == null)
        {
            return true;
        }
        
        switch (recurrencePattern.Type)
        {
            case RecurrencePatternType.Once: 
                return true;
            case RecurrencePatternType.Hourly:
                return ValidateHourly(recurrencePattern.HourlyRecurrence);
            case RecurrencePatternType.Daily:
                return ValidateDaily(recurrencePattern.DailyRecurrence);
            case RecurrencePatternType.Weekly:
                return ValidateWeekly(recurrencePattern.WeeklyRecurrence);
            case RecurrencePatternType.Monthly:
                return ValidateMonthly(recurrencePattern.MonthlyRecurrence);
            // Type values without a case fall through to true, so they are accepted without
            // checks.
            default:
                return true;
        }
    }

    
    private bool ValidateHourly(HourlyRecurrenceDto hourlyRecurrence)
    {
        // The sub-object matching the chosen type must be present; for example, Type Hourly with a
        // null HourlyRecurrence is rejected.
        if (hourlyRecurrence == null)
        {
            this.logger.LogError("No hourly recurrence provided for recurrence pattern type Hourly !");
            return false;
        }
        
        int every = hourlyRecurrence.EveryNumberOfHours;
        // The range is inclusive: 0 and 25 are rejected, while 1 and 24 are accepted.
        if (every < 1 || every > 24)
        {
            this.logger.LogError("EveryNumberOfHours recurrence must be between {Lower} and {Upper} contains invalid value for recurrence pattern type Hourly !", 1, 24);
            return false;
        }
        
        return true;
    }


    private bool ValidateDaily(DailyRecurrenceDto dailyRecurrence)
    {
        if (dailyRecurrence == null)
        {
            this.logger.LogError("No daily recurrence provided for recurrence pattern type Daily !");
            return false;
        }
        
        int every = dailyRecurrence.EveryNumberOfDays;
        // The range is inclusive, so 365 passes and 366 fails.
        if (every < 1 || every > 365)
        {
            this.logger.LogError("EveryNumberOfDays recurrence must be between {Lower} and {Upper} contains invalid value for recurrence pattern type Daily !", 1, 365);
            return false;
        }
        
        return true;
    }


    private bool ValidateWeekly(WeeklyRecurrenceDto weeklyRecurrence)
    {
        if (weeklyRecurrence == null)
        {
            this.logger.LogError("No weekly recurrence provided for recurrence pattern type Weekly!");
            return false;
        }
        
        // A weekly schedule needs at least one day, so a null list and an empty list are both
        // rejected.
        if (weeklyRecurrence.DaysOfWeek == null || weeklyRecurrence.DaysOfWeek.Count == 0)
        {
            this.logger.LogError("No DaysOfWeek defined in weekly recurrence!");
            return false;
        }

        // Collects every entry that is not a named member of its enum, such as a value cast from
        // 7. The log then lists all bad entries at once rather than only the first.
        var invalidDays = weeklyRecurrence.DaysOfWeek.Where(day => !Enum.IsDefined(day)).ToArray();
        if (invalidDays.Length == 0)
        {
            return true;
        }
        else
        {
            this.logger.LogError("DaysOfWeek must contain only valid values from Sunday=0 to Saturday=6! Invalid day(s): {Days}", string.Join(", ", invalidDays));
            return false;
        }
    }


    private bool ValidateMonthly(MonthlyRecurrenceDto monthlyRecurrence)
    {
        if (monthlyRecurrence == null)
        {
            this.logger.LogError("No monthly recurrence provided for recurrence pattern type Monthly !");
            return false;
        }

        // Both fields are checked before returning. A pattern with DayOfMonth 0 and
        // EveryNumberOfMonths 13 logs two errors and then returns false.
        var valid = true;

        int dayOfMonth = monthlyRecurrence.DayOfMonth;
        // Only the 1..31 range is checked, not the length of any month, so 31 passes even for
        // months with fewer days.
        if (dayOfMonth < 1 || dayOfMonth > 31)
        {
            this.logger.LogError("DayOfMonth recurrence must be between {Lower} and {Upper} contains invalid value for recurrence pattern type Monthly ! Provided DayOfMonth was: {DayOfMonth} !", 1, 31, monthlyRecurrence.DayOfMonth);
            valid = false;
        }

        int everyNumberOfMonths = monthlyRecurrence.EveryNumberOfMonths;
        if (everyNumberOfMonths < 1 || everyNumberOfMonths > 12)
        {
            this.logger.LogError("EveryNumberOfMonths recurrence must be between {Lower} and {Upper} contains invalid value for recurrence pattern type Monthly ! Provided EveryNumberOfMonths was: {EveryNumberOfMonths} !", 1, 12, monthlyRecurrence.EveryNumberOfMonths);
            valid = false;
        }

        return valid;
    }
}
