/*
 * Tests the scanning rules against the started gateway fixture, either by sending MediatR requests
 * or resolving services inside a scope, and in one test by calling the static dispersion helper
 * directly. Scan and file rows are written straight into the database through Insert and Db, and
 * each Db call creates a fresh CommonDbContext from the factory in a new scope. The tests cover
 * these rules: real-time enable conflicts, job reference resolution, time-frame cleanup, dashboard
 * defaults, stuck-file recovery and schedule dispersion. Rows get GUID ids, and later queries
 * filter on those ids or on a fresh storage id.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus.common;
using Jalridex.Mddso.Api.Dtos.Jobs;
using Jalridex.Mddso.Api.Helpers.Jobs;
using Jalridex.Mddso.Api.Helpers.ScanHelpers;
using Jalridex.Mddso.Api.Mediator;
using Jalridex.Mddso.Api.Mediator.Dashboard;
using Jalridex.Mddso.Api.Mediator.RTP.Enable;
using Jalridex.Mddso.Api.Mediator.Scans.CleanupScans;
using Jalridex.Mddso.Api.Repositories;
using Mddso.Common.Data.Contexts;
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Projections;
using Mddso.Common.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using File = jalridex.mdss.database.common.File;

namespace Jalridex.Mddso.Api.Tests;

/// <summary>
/// The rules the scanning jobs rest on, through the program's own services (resolved from the started
/// gateway) or the first commit's static helpers.
/// </summary>
[Collection(GatewayCollection.Name)]
public sealed class ScanningRuleTests(GatewayFixture gateway)
{
    /// <summary>
    /// The fixture's administrator, passed as UserInfo on the enable and cleanup requests.
    /// </summary>
    private static readonly UserInfo Admin = GatewayFixture.AdminInfo;

    [Fact]
    public async Task Real_time_enable_refuses_a_started_scan_and_resumes_a_stopped_one_under_its_id()
    {
        // Creates a real GitHub connection through ScanningJobTests, so the final count covers
        // only scans of this new storage.
        var storageId = await new ScanningJobTests(gateway).AddConnection(vendor: VendorType.GitHub);
        // A unique repository id, so the enable request can only find the scan inserted on the
        // next line.
        var repositoryId = $"rtp-{Guid.NewGuid():N}";
        // A Started real-time scan for the same storage and repository, begun five minutes ago.
        var scanId = await Insert(Scan(ScanningState.Started, ScanType.RealTime, TimeSpan.FromMinutes(5), storageId, repositoryId));
        // A local function, so each of the two sends gets a freshly built request.
        EnableRealTimeScanningRequest Enable() => new()
        {
            StorageId = storageId, RepositoryId = repositoryId, RepositoryName = repositoryId, UserInfo = Admin,
            WorkflowId = global::Mddso.Common.Constants.WorkflowConstants.DefaultWorkflowId
        };

        // While the matching scan is Started, enable returns Error but still reports that scan's
        // id.
        var started = await Send(Enable());
        Assert.Equal(HandlerResponse.ResultType.Error, started.Result);
        Assert.Equal(scanId, started.ScanId);

        // ExecuteUpdateAsync writes Aborted straight to the database without tracking the entity,
        // which turns the scan into a stopped one.
        await Db(db => db.Scans.Where(s => s.Id == scanId)
            .ExecuteUpdateAsync(s => s.SetProperty(x => x.ScanningState, ScanningState.Aborted)));
        var resumed = await Send(Enable());
        Assert.True(resumed.Result == HandlerResponse.ResultType.Success, resumed.ResponseMessage);
        Assert.Equal(scanId, resumed.ScanId);
        // Exactly one real-time scan on this storage shows that the resume reused the existing row
        // and did not add a new scan.
        Assert.Equal(1, await Db(db => db.Scans.CountAsync(s => s.ScanType == ScanType.RealTime && s.StorageId == storageId)));
    }

    [Fact]
    public async Task Job_references_follow_the_selection_mode_and_the_storage_protocol()
    {
        // InScope needs a result value, which is why the lambda returns true at its end.
        await gateway.InScope(async services =>
        {
            var resolver = services.GetRequiredService<IJobReferenceResolver>();
            var git = Storage(ProtocolType.Git);
            // Specific mode trims each entry, drops empty ones and removes duplicates, keeping
            // first-seen order: " b", "a", "", "b " becomes "b", "a".
            Assert.Equal(["b", "a"], await resolver.ResolveAsync(ReferenceSelectionMode.Specific, [" b", "a", "", "b "], git, "r", default));
            // A null reference list in Specific mode yields an empty result rather than an error.
            Assert.Empty(await resolver.ResolveAsync(ReferenceSelectionMode.Specific, null, git, "r", default));

            // No account: discovery fails; Default falls back per protocol, All gives nothing.
            Assert.Equal(["main"], await resolver.ResolveAsync(ReferenceSelectionMode.Default, null, git, "r", default));
            // For a Docker Hub storage, the Default fallback is "latest" instead of "main".
            Assert.Equal(["latest"], await resolver.ResolveAsync(ReferenceSelectionMode.Default, null, Storage(ProtocolType.Docker_Hub), "r", default));
            Assert.Empty(await resolver.ResolveAsync(ReferenceSelectionMode.All, null, git, "r", default));

            // Binary storage has no references in any mode, explicit ones included.
            Assert.Empty(await resolver.ResolveAsync(ReferenceSelectionMode.Specific, ["main"], Storage(ProtocolType.DirectFile), "r", default));
            return true;
        });
    }

    [Fact]
    public async Task Cleanup_takes_finished_scans_stopped_before_the_cut_off_and_refuses_other_frames()
    {
        // Completed and stopped two days ago, so it is past the one-hour cut-off and should be
        // deleted.
        var old = await Insert(Scan(ScanningState.Completed, ScanType.ScanNow, TimeSpan.FromDays(2), stopped: true));
        // Same age, but still Running, so it must survive because only finished scans are taken.
        var running = await Insert(Scan(ScanningState.Running, ScanType.ScanNow, TimeSpan.FromDays(2), stopped: true));
        // Completed but stopped only ten minutes ago, inside the cut-off, so it must survive.
        var recent = await Insert(Scan(ScanningState.Completed, ScanType.ScanNow, TimeSpan.FromMinutes(10), stopped: true));
        // The hour frames count hours: a scan stopped three hours ago is older than the one-hour cut-off.
        var hoursOld = await Insert(Scan(ScanningState.Completed, ScanType.ScanNow, TimeSpan.FromHours(3), stopped: true));

        var cleaned = await Send(new CleanupScansByTimeFrameCommandRequest { TimeFrame = TimeFrame.Hour1, UserInfo = Admin });
        // Both counts are 2: the two-day-old scan and the three-hour-old scan.
        Assert.Equal((2, 2), (cleaned.TotalScansFound, cleaned.DeletedScansCount));
        // Polls up to 50 times at 100 ms, about five seconds, until both deleted rows are gone, so
        // deletion that finishes after the response still passes.
        for (var attempt = 0; attempt < 50 && await Db(db => db.Scans.AnyAsync(s => s.Id == old || s.Id == hoursOld)); attempt++)
        {
            await Task.Delay(100);
        }

        // Reads back only the four ids inserted here, so other rows in the shared database do not
        // affect the result.
        var left = await Db(db => db.Scans.Where(s => s.Id == old || s.Id == hoursOld || s.Id == running || s.Id == recent).Select(s => s.Id).ToListAsync());
        // Both sides are ordered because the query sets no order.
        Assert.Equal(new[] { recent, running }.Order(), left.Order());

        // Day1 is rejected, and the ArgumentOutOfRangeException surfaces through Send.
        await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() =>
            Send(new CleanupScansByTimeFrameCommandRequest { TimeFrame = TimeFrame.Day1, UserInfo = Admin }));
    }

    [Fact]
    public async Task Dashboard_window_and_time_zone_are_defaulted_trimmed_and_checked()
    {
        // An empty query defaults the window to about a month; the 28 to 31 day range allows for
        // any month length.
        var defaults = await Send(new GetDashboardQuery());
        Assert.InRange((defaults.Dashboard!.Summary.WindowEnd - defaults.Dashboard.Summary.WindowStart).TotalDays, 28, 31);
        Assert.Equal(TimeZoneInfo.Utc.Id, defaults.Dashboard.Trends.TimeZone);

        // Padding and upper case in both values are accepted: " WEEK " selects the week window and
        // the zone id comes back trimmed.
        var week = await Send(new GetDashboardQuery { Window = " WEEK ", TimeZoneId = " Europe/Berlin " });
        // Rounding accepts a span that is not exactly a whole number of days.
        Assert.Equal(7, Math.Round((week.Dashboard!.Summary.WindowEnd - week.Dashboard.Summary.WindowStart).TotalDays));
        Assert.Equal("Europe/Berlin", week.Dashboard.Trends.TimeZone);

        // An unknown window name gives Error, and the message mentions "week".
        var unknown = await Send(new GetDashboardQuery { Window = "fortnight", TimeZoneId = "UTC" });
        Assert.Equal(HandlerResponse.ResultType.Error, unknown.Result);
        Assert.Contains("week", unknown.ResponseMessage);
    }

    [Fact]
    public async Task Stuck_files_are_those_of_long_running_scans_quiet_for_the_period_split_by_their_decision()
    {
        // Running, a ScanNow scan and two hours old, so it exceeds the one-hour threshold used
        // below.
        var stuck = await Insert(Scan(ScanningState.Running, ScanType.ScanNow, TimeSpan.FromHours(2)));
        // Only ten minutes old, under the threshold.
        var young = await Insert(Scan(ScanningState.Running, ScanType.ScanNow, TimeSpan.FromMinutes(10)));
        // Real-time scans are excluded even when they are running and old.
        var realTime = await Insert(Scan(ScanningState.Running, ScanType.RealTime, TimeSpan.FromHours(2), realTime: true));
        // Completed scans are excluded regardless of age.
        var done = await Insert(Scan(ScanningState.Completed, ScanType.ScanNow, TimeSpan.FromHours(2)));
        var completed = DateTime.UtcNow.AddHours(-1);
        // The decided and undecided files have the same timestamps and differ only in the
        // remediation action added below.
        var decided = StuckFile(stuck, completed, TimeSpan.FromHours(1));
        var undecided = StuckFile(stuck, completed, TimeSpan.FromHours(1));
        // Updated one minute ago, inside the 15-minute quiet period, so it appears in neither
        // list.
        var busy = StuckFile(stuck, completed, TimeSpan.FromMinutes(1));
        await Db(async db =>
        {
            db.Files.AddRange(decided, undecided, busy);
            // An Applied action whose FileScanCompletedTime equals the file's completion time is
            // what makes the decided file repairable.
            db.ObjectRemediationActions.Add(new FileRemediationAction
            {
                Id = Guid.NewGuid().ToString(), FileId = decided.Id, FileScanCompletedTime = completed, ActionName = "Quarantine",
                ObjectActionState = ObjectActionState.Applied
            });
            return await db.SaveChangesAsync();
        });

        await gateway.InScope(async services =>
        {
            var repository = services.GetRequiredService<IStuckFileRecoveryRepository>();
            var scans = await repository.GetStuckRunningScanIds(TimeSpan.FromHours(1), default);
            Assert.Contains(stuck, scans);
            Assert.DoesNotContain(young, scans);
            Assert.DoesNotContain(realTime, scans);
            Assert.DoesNotContain(done, scans);

            var quiet = TimeSpan.FromMinutes(15);
            Assert.Equal([decided.Id], (await repository.GetRepairableStuckFiles([stuck], quiet, default)).Select(f => f.Id));
            Assert.Equal([undecided.Id], (await repository.GetUnrepairableStuckFiles([stuck], quiet, default)).Select(f => f.Id));
            // The repair touches only the decided file, so the count is 1.
            Assert.Equal(1, await repository.RepairStuckFiles([stuck], quiet, default));
            return true;
        });
        // The repaired file moved from InProgress to Available.
        Assert.Equal(FileProcessingState.Available, await Db(db => db.Files.Where(f => f.Id == decided.Id).Select(f => f.ProcessingState).SingleAsync()));
    }

    [Fact]
    public void Scheduled_first_runs_follow_the_pattern_and_disperse_past_one_batch()
    {
        // Captured before the calls, so the ranges below bracket each computed run time.
        var now = DateTime.UtcNow;
        var daily = new RecurrencePatternNullable
        {
            Type = RecurrencePatternType.Daily, DailyRecurrence = new DailyRecurrenceDto { EveryNumberOfDays = 2 }
        };
        // Every two days with no delay: the first run is midnight two days after today's UTC date.
        Assert.Equal(now.Date.AddDays(2), ScanScheduleDispersionHelper.GetScanScheduleStartTimeWithDelay(daily, TimeSpan.Zero));
        var monthly = new RecurrencePatternNullable
        {
            Type = RecurrencePatternType.Monthly, MonthlyRecurrence = new MonthlyRecurrenceDto { DayOfMonth = 28, EveryNumberOfMonths = 1 }
        };
        // Day 28 monthly: the first run is midnight on the 28th, no more than one month ahead.
        var monthlyRun = ScanScheduleDispersionHelper.GetScanScheduleStartTimeWithDelay(monthly, TimeSpan.Zero);
        Assert.Equal((28, TimeSpan.Zero), (monthlyRun.Day, monthlyRun.TimeOfDay));
        Assert.InRange(monthlyRun, now, now.AddMonths(1));

        var hourly = new RecurrencePatternNullable
        {
            Type = RecurrencePatternType.Hourly, HourlyRecurrence = new HourlyRecurrenceDto { EveryNumberOfHours = 1 }
        };
        // Hourly with a five-minute delay: the run is the current time plus five minutes, bounded
        // by the times taken before and after the call.
        var hourlyRun = ScanScheduleDispersionHelper.GetScanScheduleStartTimeWithDelay(hourly, TimeSpan.FromMinutes(5));
        Assert.InRange(hourlyRun, now.AddMinutes(5), DateTime.UtcNow.AddMinutes(5));

        var five = new ScanScheduleDispersionHelper(5, hourly);
        // With five scans, every call returns zero delay.
        Assert.All(Enumerable.Range(0, 5).Select(_ => five.CalculateDelay()), delay => Assert.Equal(TimeSpan.Zero, delay));
        var seven = new ScanScheduleDispersionHelper(7, hourly);
        // CalculateDelay keeps state between calls, so the seven calls are taken in order into a
        // list.
        var delays = Enumerable.Range(0, 7).Select(_ => seven.CalculateDelay()).ToList();
        Assert.All(delays.Take(5), delay => Assert.Equal(TimeSpan.Zero, delay));
        // The sixth and seventh scans share one delay of between 1 and 60 minutes.
        Assert.InRange(delays[5].TotalMinutes, 1, 60);
        Assert.Equal(delays[5], delays[6]);
    }

    /// <summary>
    /// The account id does not exist, so reference discovery fails and the resolver's fallbacks are
    /// exercised.
    /// </summary>
    private static NewStorage Storage(ProtocolType protocol) => new()
    {
        Id = Guid.NewGuid().ToString(), Name = "rules", AccountId = "no-such-account",
        StorageType = new NewStorageType { ProtocolType = protocol }
    };

    /// <summary>
    /// StartTime is now minus age, and StopTime is the same instant when stopped; version 7 GUIDs
    /// give time-ordered ids, and the protocol is always Git.
    /// </summary>
    private static ScanCompositeProjectionSql Scan(ScanningState state, ScanType type, TimeSpan age, string storageId = "rules",
        string? repositoryId = null, bool stopped = false, bool realTime = false) => new()
    {
        Id = Guid.CreateVersion7().ToString(), Name = "rules", ScanType = type, ScanningState = state, StorageId = storageId,
        RealTimeIsEnabled = realTime, StartTime = DateTime.UtcNow - age, StopTime = stopped ? DateTime.UtcNow - age : null,
        AdditionalProperties = new AdditionalProperties
        {
            RepositoryId = repositoryId, RepositoryName = repositoryId, ProtocolType = nameof(ProtocolType.Git),
            WorkflowId = global::Mddso.Common.Constants.WorkflowConstants.DefaultWorkflowId
        }
    };

    /// <summary>
    /// An InProgress file whose LastUpdated lies the quiet span in the past.
    /// </summary>
    private static File StuckFile(string scanId, DateTime completed, TimeSpan quiet) => new()
    {
        Id = Guid.NewGuid().ToString("N"), ScanId = scanId, Name = "stuck.txt", ProcessingState = FileProcessingState.InProgress,
        ScanCompletedTime = completed, LastUpdated = DateTime.UtcNow - quiet
    };

    /// <summary>
    /// Saves the scan in its own context and returns its id for later lookups.
    /// </summary>
    private Task<string> Insert(ScanCompositeProjectionSql scan) => Db(async db =>
    {
        db.Scans.Add(scan);
        await db.SaveChangesAsync();
        return scan.Id;
    });

    /// <summary>
    /// Each call gets a new scope and a fresh context that is disposed once the action's task
    /// completes.
    /// </summary>
    private Task<T> Db<T>(Func<CommonDbContext, Task<T>> action) => gateway.InScope(async services =>
    {
        await using var db = await services.GetRequiredService<IDbContextFactory<CommonDbContext>>().CreateDbContextAsync();
        return await action(db);
    });

    /// <summary>
    /// Resolves IMediator in a new scope for every request.
    /// </summary>
    private Task<TResponse> Send<TResponse>(MediatR.IRequest<TResponse> request) =>
        gateway.InScope(services => services.GetRequiredService<MediatR.IMediator>().Send(request));
}
