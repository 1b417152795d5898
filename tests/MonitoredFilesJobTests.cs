/*
 * Sets up and tests monitored files and their background sweeps. MonitoredFilesSettings runs as a
 * module initializer when the test assembly loads, so the environment variables it sets are in
 * place before the fixture starts the gateway. They point the store, watch, staging and advisories
 * paths at a per-process temporary folder and make the rescan, watch and cleanup sweeps run every
 * two seconds. The tests borrow connection, scan-completion and GET helpers from a
 * ScanningJobTests instance on the same fixture. They upload files as multipart forms and write
 * advisory lines so that scans report chosen CVEs. Eventually polls for effects that only a sweep
 * produces.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Text.Json.Nodes;
using Jalridex.Mddso.Api.MonitoredFiles;
using Mddso.Common.Data.Contexts;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Jalridex.Mddso.Api.Tests;

/// <summary>
/// The monitored-files settings of the test run (set before the gateway starts, so its sweeps are registered):
/// folders of this run, sweeps every two seconds, and the engine stand-in's advisory feed.
/// </summary>
internal static class MonitoredFilesSettings
{
    /// <summary>
    /// The process id keeps concurrent test processes from sharing folders.
    /// </summary>
    public static readonly string Root = Path.Combine(Path.GetTempPath(), $"mddso-monitored-tests-{Environment.ProcessId}");

    /// <summary>
    /// These are computed properties, so each access rebuilds the path from Root.
    /// </summary>
    public static string Watch => Path.Combine(Root, "watch");

    public static string Staging => Path.Combine(Root, "staging");

    public static string Advisories => Path.Combine(Root, "advisories.txt");

    /// <summary>
    /// A module initializer runs once, before any type of this assembly is first used, which puts
    /// these variables ahead of the gateway's startup.
    /// </summary>
    [ModuleInitializer]
    internal static void Set()
    {
        // CreateDirectory also creates Root and does nothing if the folders exist. Only the watch
        // folder is created here.
        Directory.CreateDirectory(Watch);
        foreach (var (name, value) in new[]
                 {
                     ("MDSSC_MONITORED_FILES_ROOT", Path.Combine(Root, "store")), ("MDSSC_MONITORED_FILES_WATCH_ROOT", Watch),
                     ("MDSSC_MONITORED_FILES_RESCAN_INTERVAL_SECONDS", "2"), ("MDSSC_MONITORED_FILES_WATCH_INTERVAL_SECONDS", "2"),
                     ("MDSSC_MONITORED_FILES_CLEANUP_INTERVAL_SECONDS", "2"), ("STAGING_ROOT", Staging),
                     ("CORE_STANDIN_ADVISORIES", Advisories)
                 })
        {
            // Process-wide variables are visible to the gateway, which runs in this same process.
            Environment.SetEnvironmentVariable(name, value);
        }
    }
}

/// <summary>
/// Monitored files (job 40) and their background sweeps (B6-B8), through the started program; scans go through the
/// scan worker stand-in and the engine stand-in, whose advisories the tests write.
/// </summary>
[Collection(GatewayCollection.Name)]
public sealed class MonitoredFilesJobTests(GatewayFixture gateway)
{
    /// <summary>
    /// The instance is used only for its helpers; it shares the collection's gateway.
    /// </summary>
    private readonly ScanningJobTests scanning = new(gateway);

    [Fact]
    public async Task Monitored_files_show_the_cves_each_scan_adds_and_keep_their_schedule()
    {
        await scanning.AddConnection();
        var jwt = await gateway.Login();
        // A unique package name keeps these advisory lines and CVE counts apart from data other
        // tests leave in the shared database.
        var package = $"pkg{Guid.NewGuid():N}";
        // WriteAllText replaces any earlier advisory lines. Each line holds ecosystem, package,
        // version, CVE id and severity.
        await File.WriteAllTextAsync(MonitoredFilesSettings.Advisories, $"pypi {package} 1.0 CVE-1000-0001 High\n");

        // An interval of 0 minutes is stored as 1440, as the next assertion shows.
        var single = await Upload(jwt, "requirements.txt", $"{package}==1.0\nflask==3.0.0\n", new() { ["intervalMinutes"] = "0" });
        Assert.Equal(1440, single["rescanIntervalMinutes"]!.GetValue<int>());
        var grouped = await Upload(jwt, "app.bin", Guid.NewGuid().ToString(), new() { ["groupId"] = $"g-{package}", ["groupName"] = "Group" });
        // A grouped upload has not run yet when it is returned, so lastRunAt is null.
        Assert.Null(grouped["lastRunAt"]);
        var id = single["id"]!.GetValue<string>();
        var first = await LatestScan(id);
        // The first run has to be finished before extra file rows are attached to its scan.
        await scanning.Finished(first, jwt);
        // A thousand files that sort ahead of requirements.txt: its CVEs are read from the second page of results.
        await gateway.InScope(async services =>
        {
            await using var context = await services.GetRequiredService<IDbContextFactory<CommonDbContext>>().CreateDbContextAsync();
            context.Files.AddRange(Enumerable.Range(0, 1000).Select(i => new jalridex.mdss.database.common.File
                { Id = $"{first}-{i}", ScanId = first, Name = "empty", Path = "", ProcessingState = jalridex.mdss.database.common.FileProcessingState.Available }));
            // The saved-row count is returned only so the lambda produces a value for InScope.
            return await context.SaveChangesAsync();
        });

        // The second scan sees both advisories, one of which is new.
        await File.AppendAllTextAsync(MonitoredFilesSettings.Advisories, $"pypi {package} 1.0 CVE-1000-0002 Low\n");
        Assert.Equal(HttpStatusCode.OK, (await gateway.Send(HttpMethod.Post, $"/api/v1/monitored-files/{id}/scan-now", jwt)).StatusCode);
        await scanning.Finished(await LatestScan(id), jwt);

        var history = (await scanning.Get($"/api/v1/monitored-files/{id}/history", jwt)).AsArray();
        // History lists the newest run first. Each run's newCveIds is a JSON-encoded string
        // holding only the CVEs its scan added over the previous run: the second run shows only
        // the Low CVE.
        Assert.Equal(2, history.Count);
        Assert.Equal("[\"CVE-1000-0002\"]", history[0]!["newCveIds"]!.GetValue<string>());
        Assert.Equal("[\"CVE-1000-0001\"]", history[1]!["newCveIds"]!.GetValue<string>());
        var listed = (await scanning.Get("/api/v1/monitored-files", jwt)).AsArray();
        // The listing reports the count of new CVEs of the latest run, here 1.
        Assert.Equal(1, listed.Single(f => f!["id"]!.GetValue<string>() == id)!["newCveCount"]!.GetValue<int>());

        var disabled = await gateway.PostJson($"/api/v1/monitored-files/{id}/enabled", new { enabled = false }, jwt);
        Assert.False(disabled["enabled"]!.GetValue<bool>());
        var every5 = await gateway.PostJson($"/api/v1/monitored-files/{id}/interval", new { intervalMinutes = 5 }, jwt);
        // Changing the interval reschedules from the last run: nextRunAt equals lastRunAt plus 5
        // minutes.
        Assert.Equal(every5["lastRunAt"]!.GetValue<DateTime>().AddMinutes(5), every5["nextRunAt"]!.GetValue<DateTime>());

        Assert.Equal(HttpStatusCode.NotFound, (await gateway.Send(HttpMethod.Post, "/api/v1/monitored-files/none/scan-now", jwt)).StatusCode);
        Assert.Equal(HttpStatusCode.NoContent, (await gateway.Send(HttpMethod.Delete, $"/api/v1/monitored-files/{id}", jwt)).StatusCode);
        // The whole listing is searched as JSON text, so the id must appear nowhere in it.
        Assert.DoesNotContain(id, (await scanning.Get("/api/v1/monitored-files", jwt)).ToJsonString());
    }

    [Fact]
    public async Task Sweeps_enrol_the_watch_folder_rescan_due_files_and_remove_their_staging()
    {
        await scanning.AddConnection();
        var jwt = await gateway.Login();
        // A unique folder name gives a group id, watch_ plus the folder name, that no other test
        // produces.
        var team = $"team{Guid.NewGuid():N}";
        var dropped = Directory.CreateDirectory(Path.Combine(MonitoredFilesSettings.Watch, team)).FullName;
        // The team name inside package.json lets the cleanup check below find this file's staged
        // copy by its content.
        await File.WriteAllTextAsync(Path.Combine(dropped, "package.json"), "{\"name\":\"" + team + "\",\"dependencies\":{\"left-pad\":\"1.3.0\"}}");

        // The watch sweep enrols the folder in the background, so the listing is polled until the
        // group appears with a run recorded.
        var enrolled = await Eventually(async () => (await scanning.Get("/api/v1/monitored-files", jwt)).AsArray()
            .FirstOrDefault(f => f!["groupId"]?.GetValue<string>() == $"watch_{team}" && f["lastRunAt"] != null));
        var id = enrolled["id"]!.GetValue<string>();
        await scanning.Finished(await LatestScan(id), jwt);

        // Due now: the rescan sweep scans it again.
        await gateway.InScope(async services =>
        {
            var repository = services.GetRequiredService<IMonitoredFileRepository>();
            var file = (await repository.GetById(id))!;
            // Moving NextRunAt into the past makes the file due at the next rescan sweep.
            file.NextRunAt = DateTime.UtcNow.AddMinutes(-1);
            await repository.Update(file);
            return 0;
        });
        // The poll ends once the file has two runs; the first entry is taken as the rescan.
        var rescanned = await Eventually(async () => await gateway.InScope(async services =>
            (await services.GetRequiredService<IMonitoredFileRepository>().GetLatestRuns(id, 5)) is { Count: 2 } runs ? runs[0] : null));

        // The staged copy of a finished scan is removed by the cleanup sweep.
        await scanning.Finished(rescanned.ScanId, jwt);
        // The probe returns null while any staged package.json still holds the team name, and a
        // non-null marker once none does, because Eventually waits only for a non-null value.
        await Eventually(() => Task.FromResult(Directory.EnumerateFiles(MonitoredFilesSettings.Staging, "package.json", SearchOption.AllDirectories)
            .Any(f => File.ReadAllText(f).Contains(team)) ? null : "removed"));
    }

    /// <summary>
    /// Builds the multipart form by hand, with the file part named "file" and one string part per
    /// field. The bearer header is set directly on the request; on failure, the assertion message
    /// carries the response body.
    /// </summary>
    internal async Task<JsonNode> Upload(string jwt, string name, string content, Dictionary<string, string> fields)
    {
        using var form = new MultipartFormDataContent();
        form.Add(new ByteArrayContent(System.Text.Encoding.UTF8.GetBytes(content)), "file", name);
        foreach (var (key, value) in fields)
        {
            form.Add(new StringContent(value), key);
        }

        using var request = new HttpRequestMessage(HttpMethod.Post, "/api/v1/monitored-files") { Content = form };
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", jwt);
        using var response = await gateway.Client.SendAsync(request);
        var body = await response.Content.ReadAsStringAsync();
        Assert.True(response.IsSuccessStatusCode, body);
        return JsonNode.Parse(body)!;
    }

    /// <summary>The scan of a monitored file's newest run, read without listing (a listing stores the delta).</summary>
    private Task<string> LatestScan(string id) => gateway.InScope(async services =>
        (await services.GetRequiredService<IMonitoredFileRepository>().GetLatestRuns(id, 1)).Single().ScanId);

    /// <summary>
    /// Calls the probe up to 150 times with a 200 ms pause after each miss, about 30 seconds plus
    /// probe time, and returns the first non-null result. After that it throws TimeoutException.
    /// </summary>
    internal static async Task<T> Eventually<T>(Func<Task<T?>> probe) where T : class
    {
        for (var attempt = 0; attempt < 150; attempt++)
        {
            if (await probe() is { } found)
            {
                return found;
            }

            await Task.Delay(200);
        }

        throw new TimeoutException("The sweep did not do its work in time.");
    }
}
