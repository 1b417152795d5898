using Mddso.Common.Models;
using Mddso.Common.Data.Entities;

namespace Jalridex.Mddso.Api.Helpers.ScanHelpers;

/// <summary>
/// Spreads scheduled scans over the recurrence interval in batches.
/// </summary>
public class ScanScheduleDispersionHelper
{
    /// <summary>
    /// Up to this many scans run together at the same offset, and totals at or below it get no
    /// spacing at all.
    /// </summary>
    private const int DefaultBatchSize = 5;

    // use only 90% of the interval to leave some buffer for unexpected delays
    private const double PercentageForDispersion = 0.9;

    /// <summary>
    /// Smallest gap allowed between batches. When the default batch size would give a shorter gap,
    /// the batches are made larger instead.
    /// </summary>
    private const int MinDelayInMinutes = 1;

    private const int FallbackUnitsToAdd = MinDelayInMinutes;
    private readonly ScanScheduleDelayInfo scanScheduleDelayInfo;
    /// <summary>
    /// Zero-based batch number; it is multiplied by Delay to give the current batch's offset.
    /// </summary>
    private int batchIndex = 0;
    /// <summary>
    /// Counts scans handed out in the current batch; it returns to zero once BatchSize is reached.
    /// </summary>
    private int counter = 0;

    /// <summary>
    /// Each instance keeps state, so one instance should serve exactly one scheduling run, calling
    /// CalculateDelay once per scan in order.
    /// </summary>
    public ScanScheduleDispersionHelper(IEnumerable<ScanSource> scanSources, RecurrencePatternNullable recurrencePattern)
    {
        scanScheduleDelayInfo = GetScanScheduleDelayInfo(CountTotalScansToBeScheduled(scanSources), recurrencePattern);
    }

    public ScanScheduleDispersionHelper(int totalScansToBeScheduled, RecurrencePatternNullable recurrencePattern)
    {
        scanScheduleDelayInfo = GetScanScheduleDelayInfo(totalScansToBeScheduled, recurrencePattern);
    }

    /// <summary>
    /// Calculates the delay for the next scan and advances the batch position.
    /// </summary>
    /// <returns>The delay for the next scan.</returns>
    public TimeSpan CalculateDelay()
    {
        // Calculate the delay based on the current counter and interval
        TimeSpan delay = TimeSpan.FromMinutes(batchIndex * scanScheduleDelayInfo.Delay.TotalMinutes);

        // Increment counter and check if we need to process a new batch
        counter++;
        // Example: BatchSize 5 and Delay 10 min give scans 1–5 0 min, scans 6–10 10 min, and so
        // on.
        if (counter == scanScheduleDelayInfo.BatchSize)
        {
            // Reset counter for the next batch
            batchIndex++;
            counter = 0;
        }

        return delay;
    }

    /// <summary>
    /// Calculates the start time for the first task, including the offset of the delay value.
    /// </summary>
    /// <param name="recurrencePattern"></param>
    /// <param name="delay">The delay timespan.</param>
    /// <returns>The calculated start time.</returns>
    public static DateTime GetScanScheduleStartTimeWithDelay(RecurrencePatternNullable recurrencePattern, TimeSpan delay)
    {
        // Custom and Hourly count from now, while calendar patterns count from a future UTC
        // midnight.
        DateTime baseTime = recurrencePattern.Type switch
        {
            // Special cases (no calendar baseline)
            RecurrencePatternType.Custom => DateTime.UtcNow,
            RecurrencePatternType.Hourly => DateTime.UtcNow,
            // Pattern-based scheduling (calendar baseline)
            RecurrencePatternType.Daily => GetDailyStartTime(recurrencePattern),
            RecurrencePatternType.Weekly => GetWeeklyStartTime(recurrencePattern),
            RecurrencePatternType.Monthly => GetMonthlyStartTime(recurrencePattern),
            _ => throw new ArgumentOutOfRangeException($"Invalid recurrence pattern type: {recurrencePattern.Type}")
        };

        // Add dispersion offset
        return baseTime.Add(delay);
    }

    private static DateTime GetDailyStartTime(RecurrencePatternNullable recurrencePattern)
    {
        DateTime now = DateTime.UtcNow;

        // Start of day + N days
        DateTime nextDay = now.Date.AddDays(recurrencePattern.DailyRecurrence?.EveryNumberOfDays ?? 1);
        return nextDay;
    }

    private static DateTime GetWeeklyStartTime(RecurrencePatternNullable recurrencePattern)
    {
        DateTime now = DateTime.UtcNow;

        // Start counting from the beginning of today
        DateTime startOfWeek = now.Date;

        // today's day of the week as an integer
        int currentDayOfWeek = (int)startOfWeek.DayOfWeek;

        // Get the days of the week the workflow runs on
        IList<DayOfWeek> daysOfWeek = recurrencePattern.WeeklyRecurrence!.DaysOfWeek;

        // the number of days until the next specified week
        int nextWeeks = 7 * (recurrencePattern.WeeklyRecurrence?.EveryNumberOfWeeks ?? 1);

        // Determine the next scheduled time based on todays date
        int daysToNextScheduledTime = daysOfWeek.Any(day => (int)day > currentDayOfWeek)
            ? daysOfWeek.Where(day => (int)day > currentDayOfWeek).Min(day => (int)day) - currentDayOfWeek
            : daysOfWeek.Any()
                ? nextWeeks - currentDayOfWeek + daysOfWeek.Min(day => (int)day)
                : 1;

        DateTime nextRun = startOfWeek.AddDays(daysToNextScheduledTime);
        return nextRun;
    }

    private static DateTime GetMonthlyStartTime(RecurrencePatternNullable recurrencePattern)
    {
        DateTime now = DateTime.UtcNow;

        int day = recurrencePattern.MonthlyRecurrence?.DayOfMonth ?? now.Day;
        // The day is clamped to the current month's length, so day 31 in April becomes the 30th.
        day = Math.Min(day, DateTime.DaysInMonth(now.Year, now.Month));

        DateTime candidate = new(now.Year, now.Month, day, 0, 0, 0, DateTimeKind.Utc);
        int monthly = recurrencePattern.MonthlyRecurrence?.EveryNumberOfMonths ?? 1;

        // A day that has already passed this month, or is today, moves a full period ahead; a
        // later day in this month moves by one period fewer.
        if (candidate.Day <= now.Day)
        {
            return candidate.AddMonths(monthly);
        }

        return candidate.AddMonths(monthly - 1);
    }

    private static ScanScheduleDelayInfo GetScanScheduleDelayInfo(int totalScansToBeScheduled,
        RecurrencePatternNullable recurrencePattern
    )
    {
        // With this many scans or fewer, every scan gets a zero delay.
        if (totalScansToBeScheduled <= DefaultBatchSize)
        {
            return new ScanScheduleDelayInfo { Delay = TimeSpan.Zero, BatchSize = DefaultBatchSize };
        }

        // This is already reduced to 90% of the interval.
        double intervalMinutes = GetIntervalInMinutes(recurrencePattern);

        // Step 1: First attempt with DefaultBatchSize
        ScanScheduleDelayInfo scanScheduleDelayInfo =
            CalculateScanSchedule(totalScansToBeScheduled, DefaultBatchSize, intervalMinutes);

        // If computed delay is at least 1 minute, use it
        if (scanScheduleDelayInfo.Delay.TotalMinutes >= MinDelayInMinutes)
        {
            return scanScheduleDelayInfo;
        }

        // Compute max scans per batch that keep the delay >= 1 minute
        int runsPerBatches = Math.Max(1, (int)(intervalMinutes / MinDelayInMinutes));
        int batchSize = (int)Math.Ceiling((double)totalScansToBeScheduled / runsPerBatches);

        ScanScheduleDelayInfo result = CalculateScanSchedule(totalScansToBeScheduled, batchSize, intervalMinutes);
        return result;
    }

    /// <summary>
    /// Counts the total number of scans that will be scheduled across all scan sources.
    /// </summary>
    /// <param name="scanSources">The scan sources containing repositories and references.</param>
    /// <returns>The total number of scans to be scheduled.</returns>
    private static int CountTotalScansToBeScheduled(IEnumerable<ScanSource> scanSources)
    {
        int totalScans = 0;
        foreach (ScanSource scanSource in scanSources)
        {
            foreach (RepositoryInfo repository in scanSource.Repositories)
            {
                if (repository.ReferencesToScan is not null && repository.ReferencesToScan.Any())
                {
                    totalScans += repository.ReferencesToScan.Count();
                }
                else
                {
                    // If no specific references, each repository gets one scan (default branch)
                    totalScans++;
                }
            }
        }

        return totalScans;
    }

    /// <summary>
    /// Converts the recurrence interval into a value measured in minutes.
    /// </summary>
    /// <param name="recurrencePattern">The recurrence pattern containing the interval.</param>
    /// <returns>The interval in minutes.</returns>
    private static double GetIntervalInMinutes(RecurrencePatternNullable recurrencePattern)
    {
        double intervalMinutes = recurrencePattern.Type switch
        {
            // For CRON custom expressions, use a fixed interval of one minute.
            RecurrencePatternType.Custom => 1,

            // For hourly schedules, simply convert the hour count into minutes.
            RecurrencePatternType.Hourly => 60L * recurrencePattern.HourlyRecurrence?.EveryNumberOfHours ?? 1,

            // For daily, weekly, or monthly schedules, use 1440 minutes (1 day) to determine
            // the interval to use to calculate the dispersion between the scheduled scans
            // to avoid many resources being accessed at the same time.
            RecurrencePatternType.Daily or RecurrencePatternType.Weekly or RecurrencePatternType.Monthly => 1_440,

            _ => throw new ArgumentOutOfRangeException($"Invalid recurrence pattern type: {recurrencePattern.Type}")
        };

        // Example: a daily pattern gives 1440 × 0.9 = 1296 minutes.
        return intervalMinutes * PercentageForDispersion;
    }

    /// <summary>
    /// computes the spacing between batches
    /// </summary>
    /// <param name="totalScans">Total number of scans available to be scheduled.
    /// </param>
    /// <param name="batchSize">Size of each scheduled batch.
    /// </param>
    /// <param name="intervalMinutes">Length of the scheduling window in minutes
    /// </param>
    /// <returns>The scheduling information that contains delay info between the batch of scheduled scans
    /// and dispersion as well as the batch size.
    /// </returns>
    private static ScanScheduleDelayInfo CalculateScanSchedule(int totalScans, int batchSize, double intervalMinutes)
    {
        // Integer division rounds down. Example: 12 scans in batches of 5 give 2 batches, so 1296
        // min gives a 648 min delay, and the leftover third batch starts at 1296 min.
        int numberOfBatches = totalScans / batchSize;
        double delayMinutes = intervalMinutes / numberOfBatches;

        return new ScanScheduleDelayInfo
        {
            Delay = TimeSpan.FromMinutes(delayMinutes),
            BatchSize = batchSize,
        };
    }

    /// <summary>
    /// DTO that holds scheduling information for delay value between a scans, and batch size.
    /// </summary>
    public class ScanScheduleDelayInfo
    {
        /// <summary>
        /// Gets the delay between scan batches used to space out scheduled scans.
        /// </summary>
        public required TimeSpan Delay { get; init; }

        /// <summary>
        /// Gets or sets batch size of scans to be processed together within the delay
        /// (the amount of scans that can run without any delay between them).
        /// </summary>
        public required int BatchSize { get; init; }
    }
}
