/*
 * Runs each scanning job end to end against the started program: scan-now and job starts, direct
 * uploads, scheduled jobs, real-time protection, job cancel and delete, result browsing,
 * retention, the dashboard and event-bus subscriptions. Most tests first build a local-folder
 * connection with AddConnection, which also calls EnsureEngine so one engine pool and instance
 * exist. They start work through MediatR requests sent in a service scope and read results over
 * HTTP with the admin JWT. Scans run in the background, so Finished and Until poll every 200 ms
 * until a state appears or their attempts run out. Some checks read the database directly through
 * a CommonDbContext from the registered factory.
 */
using System.IO.Compression;
using System.Net;
using System.Text.Json.Nodes;
using jalridex.mdss.eventbus.common;
using Jalridex.StandIn.Services.Core;
using Jalridex.Mddso.Api.Controllers;
using Jalridex.Mddso.Api.Dtos.Jobs;
using Jalridex.Mddso.Api.Enums.Audit;
using Jalridex.Mddso.Api.Dtos.ScanInstance;
using Jalridex.Mddso.Api.Dtos.ScanPool;
using Jalridex.Mddso.Api.Dtos.ScanPool.Type;
using Jalridex.Mddso.Api.EventBus.Events.ScanPool.RpcResponses;
using jalridex.mdss.core.infrastructure;
using Microsoft.AspNetCore.Mvc;
using Jalridex.Mddso.Api.Mediator;
using Jalridex.Mddso.Api.Mediator.Jobs.CreateScheduledJob;
using Jalridex.Mddso.Api.Mediator.Jobs.StartJob;
using Jalridex.Mddso.Api.Mediator.Scans.StartScan;
using Jalridex.Mddso.Api.Mediator.Service.AddService;
using Mddso.Common.Models;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.EntityFrameworkCore;
using Mddso.Common.Data.Contexts;
using Mddso.Common.Events;
using Mddso.Common.Events.Scans;
using Mddso.Common.RpcResponses;
using Jalridex.Mddso.Api.EventBus;
using Jalridex.Mddso.Api.Mediator.Jobs.CancelJob;
using Jalridex.Mddso.Api.Mediator.Jobs.DeleteJobs;
using Jalridex.Mddso.Api.Mediator.RTP.Delete;
using Jalridex.Mddso.Api.Mediator.RTP.Disable;
using Jalridex.Mddso.Api.Mediator.RTP.Enable;
using Jalridex.Mddso.Api.Mediator.RTP.GetStoragesWithRealTime;
using Jalridex.Mddso.Api.Mediator.Scans.StartDirectScan;
using Jalridex.Mddso.Api.Services.Interfaces;

namespace Jalridex.Mddso.Api.Tests;

/// <summary>
/// The scanning jobs, each through the started program; the licence-gated starts go through the MediatR
/// requests the program registers (the licence stand-in always refuses).
/// </summary>
[Collection(GatewayCollection.Name)]
public sealed class ScanningJobTests(GatewayFixture gateway)
{
    /// <summary>
    /// The requesting user for every MediatR request in this class.
    /// </summary>
    private static readonly UserInfo Admin = GatewayFixture.AdminInfo;

    [Fact]
    public async Task Scan_now_scans_two_repositories_and_lists_their_results()
    {
        var jwt = await gateway.Login();
        var storageId = await AddConnection();
        // Two start paths are covered. The scan request scans "web" at reference "main" with the
        // default workflow, and the job request scans "api".
        var viaScans = await Send(new StartScanCommandRequest
        {
            StorageId = storageId, StorageName = "local", ScanType = Dtos.Scan.Type.ScanTypeDto.Instant,
            RepositoryId = "web", RepositoryName = "web", ProtocolType = ProtocolType.DirectFile,
            RepositoryReference = ["main"], WorkflowId = global::Mddso.Common.Constants.WorkflowConstants.DefaultWorkflowId,
            UserInfo = Admin
        });
        Assert.True(viaScans.Result == HandlerResponse.ResultType.Success, viaScans.ResponseMessage);
        var viaJobs = await Send(new StartJobCommandRequest
        {
            Dto = new StartJobDto { Targets = [new JobTargetDto { StorageId = storageId, RepositoryId = "api", RepositoryName = "api" }] },
            UserInfo = Admin
        });
        Assert.True(viaJobs.Result == HandlerResponse.ResultType.Success, viaJobs.ResponseMessage);

        // Both ScanIds and JobIds hold ids that are read at /Scans/{id}.
        var web = await Finished(viaScans.ScanIds!.Single()!, jwt);
        var api = await Finished(viaJobs.JobIds.Single(), jwt);
        // The status may come back as the enum name or as its number, so both forms are accepted.
        Assert.Contains(web["scanStatus"]!.ToString(), new[] { "Completed", "9" });
        Assert.Contains(api["scanStatus"]!.ToString(), new[] { "Completed", "9" });

        var files = await Get($"/api/v1/Scans/{viaScans.ScanIds!.Single()}/files?page=0&pageSize=10", jwt);
        Assert.Contains("package.json", files.ToJsonString());

        // A target on a connection id that does not exist makes the job start fail with Error.
        var unknown = await Send(new StartJobCommandRequest
        {
            Dto = new StartJobDto { Targets = [new JobTargetDto { StorageId = "no-such-connection", RepositoryId = "x" }] },
            UserInfo = Admin
        });
        Assert.Equal(HandlerResponse.ResultType.Error, unknown.Result);
    }

    [Fact]
    public async Task Direct_upload_scans_two_files_and_refuses_an_unsafe_name()
    {
        var jwt = await gateway.Login();
        // No connection is made here, so the engine pool and instance must be ensured directly.
        await EnsureEngine();
        // Both files are in-memory streams of text.
        var started = await Send(new StartDirectScanCommandRequest
        {
            Files = [Upload("notes.txt", "hello"), Upload("package.json", """{"dependencies":{"lodash":"4.17.21"}}""")],
            WorkflowId = global::Mddso.Common.Constants.WorkflowConstants.DefaultWorkflowId, JobName = "upload", UserInfo = Admin
        });
        Assert.True(started.Result == HandlerResponse.ResultType.Success, started.ResponseMessage);
        var scanId = started.ScanIds!.Single()!;
        await Finished(scanId, jwt);
        var files = (await Get($"/api/v1/Scans/{scanId}/files?page=0&pageSize=10", jwt)).ToJsonString();
        Assert.Contains("notes.txt", files);
        Assert.Contains("package.json", files);

        // A name with a parent-directory segment is refused, and the request returns Error.
        var refused = await Send(new StartDirectScanCommandRequest
        {
            Files = [Upload("../escape.txt", "x")],
            WorkflowId = global::Mddso.Common.Constants.WorkflowConstants.DefaultWorkflowId, UserInfo = Admin
        });
        Assert.Equal(HandlerResponse.ResultType.Error, refused.Result);
    }

    [Fact]
    public async Task Scheduled_job_is_listed_and_runs_when_due()
    {
        var jwt = await gateway.Login();
        var storageId = await AddConnection();
        // An hourly schedule, every one hour, over the two repositories of the same connection.
        var dto = new CreateScheduledJobDto
        {
            Name = "hourly", RecurrencePattern = new RecurrencePatternNullable
            {
                Type = RecurrencePatternType.Hourly, HourlyRecurrence = new HourlyRecurrenceDto { EveryNumberOfHours = 1 }
            },
            Targets = [new JobTargetDto { StorageId = storageId, RepositoryId = "web" }, new JobTargetDto { StorageId = storageId, RepositoryId = "api" }]
        };
        var created = await Send(new CreateScheduledJobCommandRequest { Dto = dto, UserInfo = Admin });
        Assert.True(created.Result == HandlerResponse.ResultType.Success, created.ResponseMessage);
        // One job id is returned for each target.
        Assert.Equal(2, created.JobIds.Count);
        var schedules = (await Get("/api/v1/Scans/schedules", jwt)).ToJsonString();
        Assert.Contains(created.JobIds[0], schedules);

        // Creating the same schedule again fails and names both repositories, in target order, in
        // FailedRepositories.
        var again = await Send(new CreateScheduledJobCommandRequest { Dto = dto, UserInfo = Admin });
        Assert.Equal(HandlerResponse.ResultType.Error, again.Result);
        Assert.Equal(["web", "api"], again.FailedRepositories);

        // The database is polled until a scan tied to the first schedule id appears. That is at
        // most 150 reads 200 ms apart, about 30 s.
        var scheduled = await Until(() => gateway.InScope(async services =>
        {
            await using var db = await services.GetRequiredService<IDbContextFactory<CommonDbContext>>().CreateDbContextAsync();
            return await db.Scans.Where(s => s.ScanScheduleId == created.JobIds[0]).Select(s => s.Id).FirstOrDefaultAsync();
        }), id => id != null);
        Assert.Contains(scheduled!, (await Finished(scheduled!, jwt)).ToJsonString());
    }

    [Fact]
    public async Task Real_time_protection_is_enabled_listed_disabled_and_deleted()
    {
        var jwt = await gateway.Login();
        // A GitHub vendor makes AddConnection use the Git protocol. The "one" repository holds
        // only main.py.
        var storageId = await AddConnection(vendor: VendorType.GitHub, singleFileRepository: "one");
        var enabled = await Send(new EnableRealTimeScanningRequest
        {
            StorageId = storageId, RepositoryId = "one", RepositoryName = "one", UserInfo = Admin,
            WorkflowId = global::Mddso.Common.Constants.WorkflowConstants.DefaultWorkflowId
        });
        Assert.True(enabled.Result == HandlerResponse.ResultType.Success, enabled.ResponseMessage);
        // A real-time scan settles in Idle instead of Completed, which is why Finished counts Idle
        // as done.
        Assert.Contains((await Finished(enabled.ScanId!, jwt))["scanStatus"]!.ToString(), new[] { "Idle", "8" });
        // The scan's statistics row is read directly. It shares the scan id and must count the
        // single main.py.
        var statistics = await gateway.InScope(async services =>
        {
            await using var db = await services.GetRequiredService<IDbContextFactory<CommonDbContext>>().CreateDbContextAsync();
            return await db.ScanStatistics.SingleAsync(s => s.Id == enabled.ScanId);
        });
        Assert.Equal(1, statistics.TotalFiles);
        var listed = await Send(new GetStoragesWithRealtimeQuery());
        Assert.NotEmpty(listed.Storages);

        // After a disable, the real-time scan moves to Aborted. A second disable of the same
        // repository is refused with Error.
        var disabled = await Send(new DisableRealTimeScanningRequest { StorageId = storageId, RepositoryId = "one", UserInfo = Admin });
        Assert.True(disabled.Result == HandlerResponse.ResultType.Success, disabled.ResponseMessage);
        await Until(() => Finished(enabled.ScanId!, jwt), scan => scan["scanStatus"]!.ToString() is "Aborted" or "11");
        var again = await Send(new DisableRealTimeScanningRequest { StorageId = storageId, RepositoryId = "one", UserInfo = Admin });
        Assert.Equal(HandlerResponse.ResultType.Error, again.Result);

        // ForceDelete removes the scan, which is then polled until /Scans/{id} answers 404.
        var deleted = await Send(new DeleteRealTimeScanRequest { StorageId = storageId, RepositoryId = "one", ForceDelete = true, UserInfo = Admin });
        Assert.True(deleted.Result == HandlerResponse.ResultType.Success, deleted.ResponseMessage);
        await Until(() => gateway.Send(HttpMethod.Get, $"/api/v1/Scans/{enabled.ScanId}", jwt), r => r.StatusCode == HttpStatusCode.NotFound);
    }

    [Fact]
    public async Task Jobs_are_listed_read_cancelled_deleted_and_a_running_scan_stops()
    {
        var jwt = await gateway.Login();
        // The 400 extra pages in "web" keep that scan running long enough for the stop below to
        // reach it while it runs.
        var storageId = await AddConnection(extraFiles: 400);
        var job = await Send(new StartJobCommandRequest
        {
            Dto = new StartJobDto { Targets = [new JobTargetDto { StorageId = storageId, RepositoryId = "web" }, new JobTargetDto { StorageId = storageId, RepositoryId = "api" }] },
            UserInfo = Admin
        });
        Assert.Equal(2, job.JobIds.Count);
        // A POST to /Scans/{id} with no body stops that scan.
        using (var stop = await gateway.Send(HttpMethod.Post, $"/api/v1/Scans/{job.JobIds[0]}", jwt))
        {
            Assert.Equal(HttpStatusCode.OK, stop.StatusCode);
        }

        Assert.Contains((await Finished(job.JobIds[0], jwt))["scanStatus"]!.ToString(), new[] { "Aborted", "11" });
        // The stop left the last file unscanned: the gateway audits it as a file scan that was aborted.
        var audited = await Until(() => Get($"/api/v1/Audit?LogType={(int)AuditLogType.FileScanned}&Search=page99.html", jwt),
            page => page["entries"]!.AsArray().Count > 0);
        Assert.Contains("Scan for page99.html Aborted", audited["entries"]![0]!["renderedMessage"]!.ToString());
        // The second job is left to finish and must then appear both in the job list and at its
        // own endpoint.
        await Finished(job.JobIds[1], jwt);
        Assert.Contains(job.JobIds[1], (await Get("/api/v1/Jobs", jwt)).ToJsonString());
        Assert.Contains(job.JobIds[1], (await Get($"/api/v1/Jobs/{job.JobIds[1]}", jwt)).ToJsonString());

        // Cancelling a job that exists succeeds. A random GUID gives NotFound rather than Error.
        var cancelled = await Send(new CancelJobCommandRequest { JobId = job.JobIds[1], UserInfo = Admin });
        Assert.True(cancelled.Result == HandlerResponse.ResultType.Success, cancelled.ResponseMessage);
        var unknown = await Send(new CancelJobCommandRequest { JobId = Guid.NewGuid().ToString(), UserInfo = Admin });
        Assert.Equal(HandlerResponse.ResultType.NotFound, unknown.Result);

        // Deletion is asynchronous, so the job is polled until its endpoint answers 404.
        await Send(new DeleteJobsCommandRequest { JobIds = job.JobIds, UserInfo = Admin });
        await Until(() => gateway.Send(HttpMethod.Get, $"/api/v1/Jobs/{job.JobIds[1]}", jwt), r => r.StatusCode == HttpStatusCode.NotFound);
    }

    [Fact]
    public async Task Results_are_browsed_by_list_connection_repository_id_files_core_result_and_archive()
    {
        var jwt = await gateway.Login();
        var storageId = await AddConnection();
        var scanId = (await Send(new StartJobCommandRequest
        {
            Dto = new StartJobDto { Targets = [new JobTargetDto { StorageId = storageId, RepositoryId = "web", RepositoryName = "web" }] },
            UserInfo = Admin
        })).JobIds.Single();
        await Finished(scanId, jwt);

        // The one scan must show up in each listing view: all scans, the latest, the latest per
        // connection, the "web" repository and its own overview.
        Assert.Contains(scanId, (await Get("/api/v1/Scans", jwt)).ToJsonString());
        Assert.Contains(scanId, (await Get("/api/v1/Scans/latest", jwt)).ToJsonString());
        Assert.Contains(scanId, (await Get($"/api/v1/Scans/{storageId}/latest", jwt)).ToJsonString());
        Assert.Contains(scanId, (await Get($"/api/v1/Scans/{storageId}/web", jwt)).ToJsonString());
        Assert.Contains(scanId, (await Get($"/api/v1/Scans/{scanId}/overview", jwt)).ToJsonString());

        // Searching "bundle" with a page of two returns bundle.zip but not index.js, so the search
        // filters by name.
        var page = (await Get($"/api/v1/Scans/{scanId}/files?page=0&pageSize=2&search=bundle", jwt)).ToJsonString();
        Assert.Contains("bundle.zip", page);
        Assert.DoesNotContain("index.js", page);

        // The bundle.zip row gives the hash and ScanResultId used for the engine result and
        // archive endpoints.
        var archive = await gateway.InScope(async services =>
        {
            await using var db = await services.GetRequiredService<IDbContextFactory<CommonDbContext>>().CreateDbContextAsync();
            return await db.Files.SingleAsync(f => f.ScanId == scanId && f.Name == "bundle.zip");
        });
        Assert.Contains(archive.Hash!, (await Get($"/api/v1/Scans/{archive.ScanResultId}/core-result", jwt)).ToJsonString());
        // The archive listing shows the requirements.txt that AddConnection wrote inside
        // bundle.zip.
        Assert.Contains("requirements.txt", (await Get($"/api/v1/Scans/{archive.ScanResultId}/archive?count=10&offset=0", jwt)).ToJsonString());
        // A malformed id is answered with 400, not 404.
        using var bad = await gateway.Send(HttpMethod.Get, "/api/v1/Scans/not-an-id", jwt);
        Assert.Equal(HttpStatusCode.BadRequest, bad.StatusCode);
    }

    [Fact]
    public async Task Retention_deletes_scans_and_cleans_up_by_time_frame()
    {
        var jwt = await gateway.Login();
        var storageId = await AddConnection();
        var ids = (await Send(new StartJobCommandRequest
        {
            Dto = new StartJobDto { Targets = [new JobTargetDto { StorageId = storageId, RepositoryId = "web" }, new JobTargetDto { StorageId = storageId, RepositoryId = "api" }] },
            UserInfo = Admin
        })).JobIds;
        // Both scans are waited on before any delete.
        foreach (var id in ids)
        {
            await Finished(id, jwt);
        }

        // The ids to delete go as a JSON array in the body of the DELETE.
        using (var delete = await gateway.Send(HttpMethod.Delete, "/api/v1/Scans", jwt, new[] { ids[0] }))
        {
            Assert.Equal(HttpStatusCode.OK, delete.StatusCode);
        }

        await Until(() => gateway.Send(HttpMethod.Get, $"/api/v1/Scans/{ids[0]}", jwt), r => r.StatusCode == HttpStatusCode.NotFound);

        // A cleanup over TimeFrame.Hour1 only has to succeed. The error body is shown if it does
        // not.
        using (var cleanup = await gateway.Send(HttpMethod.Post, "/api/v1/Scans/cleanup", jwt, new { timeFrame = TimeFrame.Hour1 }))
        {
            Assert.True(cleanup.IsSuccessStatusCode, await cleanup.Content.ReadAsStringAsync());
        }

        // An empty id array is refused with 400.
        using var empty = await gateway.Send(HttpMethod.Delete, "/api/v1/Scans", jwt, Array.Empty<string>());
        Assert.Equal(HttpStatusCode.BadRequest, empty.StatusCode);
    }

    [Fact]
    public async Task Dashboard_summarises_a_window_and_ranks_risky_repositories()
    {
        var jwt = await gateway.Login();
        var storageId = await AddConnection();
        var scanId = (await Send(new StartJobCommandRequest
        {
            Dto = new StartJobDto { Targets = [new JobTargetDto { StorageId = storageId, RepositoryId = "web", RepositoryName = "web" }] },
            UserInfo = Admin
        })).JobIds.Single();
        await Finished(scanId, jwt);

        // These calls only need to succeed, for different windows, time zones, a connection filter
        // and ranking counts.
        Assert.NotNull(await Get("/api/v1/Dashboard?window=week&timezone=Europe/Berlin", jwt));
        await Get($"/api/v1/Dashboard?window=month&timezone=UTC&connection_id={storageId}", jwt);
        await Get("/api/v1/Dashboard/top-risky?window=week&count=5", jwt);
        await Get($"/api/v1/Services/{storageId}/top-risky?count=5", jwt);
        await Get("/api/v1/Scans/vulnerability-trends/details?interval=Daily&periods=3", jwt);
        // A time zone name that cannot be resolved is refused with 400.
        using var badZone = await gateway.Send(HttpMethod.Get, "/api/v1/Dashboard?window=week&timezone=Mars/Olympus", jwt);
        Assert.Equal(HttpStatusCode.BadRequest, badZone.StatusCode);
    }

    [Fact]
    public async Task Background_subscriptions_answer_detailed_scan_and_credentials_and_the_sweep_runs()
    {
        var jwt = await gateway.Login();
        var storageId = await AddConnection();
        var scanId = (await Send(new StartJobCommandRequest
        {
            Dto = new StartJobDto { Targets = [new JobTargetDto { StorageId = storageId, RepositoryId = "api" }] },
            UserInfo = Admin
        })).JobIds.Single();
        await Finished(scanId, jwt);

        // The database, the event bus and the sweep service all come from one scope, opened once
        // for the whole block.
        await gateway.InScope(async services =>
        {
            await using var db = await services.GetRequiredService<IDbContextFactory<CommonDbContext>>().CreateDbContextAsync();
            // Api.csproj is the file whose SBOM should list exactly one package.
            var file = await db.Files.FirstAsync(f => f.ScanId == scanId && f.Name == "Api.csproj");
            var bus = services.GetRequiredService<IEventBusService>();
            // The detailed-scan RPC returns the engine result for a file. Its SHA-256 must equal
            // the stored hash, and its SBOM must list the package referenced in Api.csproj.
            var detailed = await bus.PublishRpc<GetDetailedScanRpcEvent, GetDetailedScanRpcResponse>(
                new GetDetailedScanRpcEvent { FileId = file.Id, DataId = file.ScanResultId! });
            Assert.Equal(file.Hash, detailed.CoreScanResultRest!.FileInfo!.Sha256);
            Assert.Equal("Serilog", detailed.CoreScanResultRest.SbomInfo!.OverviewReport!.Packages!.Single().PackageName);
            // Ids that match nothing give NOT_FOUND rather than an exception.
            var missing = await bus.PublishRpc<GetDetailedScanRpcEvent, GetDetailedScanRpcResponse>(
                new GetDetailedScanRpcEvent { FileId = "none", DataId = "none" });
            Assert.Equal(RpcResponse.ResultType.NOT_FOUND, missing.Result);

            // The credentials check is published through the bus from the factory, with
            // direct-exchange options naming the queue, exchange and routing key. The JSON given
            // must validate as Success.
            var validated = await services.GetRequiredService<IEventBusFactory>().GetEventBusInstance()
                .PublishRpc<ValidateCredentialsEvent, ValidateCredentialsRpcResponse>(new ValidateCredentialsEvent { Credentials = "{\"user\":\"u\"}" },
                    StoragesEvents.GetDirectEventBusOptions("validate_credentials_request_Direct_queue", "storages_specific_storage", "validate_credentials_request_Direct"));
            Assert.Equal(RpcResponse.ResultType.Success, validated.Result);

            // One sweep is run with no cancellation. The test only requires that it completes
            // without throwing.
            await services.GetRequiredService<IStuckFileRecoveryService>().Sweep(CancellationToken.None);
            return true;
        });
    }

    private static StartDirectScanCommandRequestFileInfo Upload(string name, string content) =>
        new() { FileName = name, FileSize = content.Length, Stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(content)) };

    /// <summary>
    /// Reads up to 150 times, 200 ms apart (about 30 s plus read time). It returns the first value
    /// that meets done and otherwise throws TimeoutException.
    /// </summary>
    private static async Task<T> Until<T>(Func<Task<T>> read, Func<T, bool> done)
    {
        for (var attempt = 0; attempt < 150; attempt++)
        {
            var value = await read();
            if (done(value))
            {
                return value;
            }

            await Task.Delay(200);
        }

        throw new TimeoutException("The condition was not met in time.");
    }

    /// <summary>
    /// A scan pool with one instance on the engine stand-in (which adds the default scan configuration),
    /// through the controller actions the program builds, once per run.
    /// </summary>
    private async Task EnsureEngine()
    {
        // The lock makes only the first caller create the task, and every later caller reuses it.
        // The await happens after the lock, since C# does not allow await inside lock.
        lock (EngineLock)
        {
            // engine is static, so the pool and instance are made once per test run and shared by
            // every instance of this class.
            engine ??= gateway.InScope(async services =>
            {
                var pools = gateway.Controller<ScanPoolsController>(services);
                var pool = (await pools.AddScanPool(new AddScanPoolDto { Name = $"pool-{Guid.NewGuid():N}", ScanPoolType = ScanPoolTypeDto.MdCore }))
                    .Result as ObjectResult;
                var poolId = ((AddScanPoolRpcResponse)pool!.Value!).ScanPoolId!;
                var instances = gateway.Controller<ScanInstancesController>(services);
                var added = await instances.AddScanInstance(new AddScanInstanceDto
                {
                    ScanPoolId = poolId, Url = CoreStandIn.ConfiguredUrl + "/",
                    ApiKey = Environment.GetEnvironmentVariable("CORE_STANDIN_APIKEY") ?? "core-standin-key", Timeout = TimeSpan.FromSeconds(30),
                    ScanInstanceType = ScanInstanceTypeDto.MdCore
                });
                // A failure here faults the cached task, so each later EnsureEngine rethrows the
                // same exception.
                Assert.IsType<OkObjectResult>(added.Result);
                return poolId;
            });
        }

        await engine;
    }

    private static readonly object EngineLock = new();
    private static Task<string>? engine;

    /// <summary>
    /// Sends the request through IMediator resolved in its own scope, bypassing HTTP and its
    /// policy.
    /// </summary>
    internal async Task<TResponse> Send<TResponse>(IRequest<TResponse> request) =>
        await gateway.InScope(services => services.GetRequiredService<IMediator>().Send(request));

    /// <summary>
    /// The body is read once and used both in the failure message and for parsing.
    /// </summary>
    internal async Task<JsonNode> Get(string path, string jwt)
    {
        using var response = await gateway.Send(HttpMethod.Get, path, jwt);
        var body = await response.Content.ReadAsStringAsync();
        Assert.True(response.IsSuccessStatusCode, $"{path}: {(int)response.StatusCode} {body}");
        return JsonNode.Parse(body)!;
    }

    /// <summary>The scan (GET /Scans/{id}) once it is no longer pending or running.</summary>
    internal async Task<JsonNode> Finished(string scanId, string jwt)
    {
        // Polls up to 100 times, 200 ms apart (about 20 s). Failed ends the wait, and so does
        // Idle, which is where real-time scans settle. Each state may arrive as a name or a
        // number.
        for (var attempt = 0; attempt < 100; attempt++)
        {
            var scan = await Get($"/api/v1/Scans/{scanId}", jwt);
            if (scan["scanStatus"]?.ToString() is "Completed" or "Failed" or "Aborted" or "Idle" or "9" or "10" or "11" or "8")
            {
                return scan;
            }

            await Task.Delay(200);
        }

        throw new TimeoutException($"Scan {scanId} did not finish.");
    }

    /// <summary>
    /// A connection to a local folder with two repositories: "web" (package.json, a zip holding a
    /// requirements.txt) and "api" (a .csproj and a requirements.txt), and a repository of one file if named.
    /// </summary>
    internal async Task<string> AddConnection(int extraFiles = 0, VendorType vendor = VendorType.Generic, string? singleFileRepository = null)
    {
        // An engine must exist before anything is scanned from this connection.
        await EnsureEngine();
        // Each call gets a fresh temporary root, with "web" and "api" as subfolders that become
        // the repositories.
        var root = Directory.CreateTempSubdirectory("scanning-source-").FullName;
        var web = Directory.CreateDirectory(Path.Combine(root, "web")).FullName;
        var api = Directory.CreateDirectory(Path.Combine(root, "api")).FullName;
        await File.WriteAllTextAsync(Path.Combine(web, "package.json"),
            """{"name":"web","dependencies":{"left-pad":"^1.3.0","express":"4.18.2"}}""");
        await File.WriteAllTextAsync(Path.Combine(web, "index.js"), "console.log('hi');\n");
        // The zip holds a requirements.txt, which the archive endpoint lists later.
        using (var zip = ZipFile.Open(Path.Combine(web, "bundle.zip"), ZipArchiveMode.Create))
        {
            await using var entry = zip.CreateEntry("requirements.txt").Open();
            await entry.WriteAsync("requests==2.31.0\nflask==3.0.0\n"u8.ToArray());
        }

        await File.WriteAllTextAsync(Path.Combine(api, "Api.csproj"),
            """<Project><ItemGroup><PackageReference Include="Serilog" Version="4.0.0" /></ItemGroup></Project>""");
        await File.WriteAllTextAsync(Path.Combine(api, "requirements.txt"), "django==5.0.1\n");
        if (singleFileRepository != null)
        {
            await File.WriteAllTextAsync(Path.Combine(Directory.CreateDirectory(Path.Combine(root, singleFileRepository)).FullName, "main.py"), "print('hi')\n");
        }

        // Extra pages named page0.html, page1.html and so on are written into "web" to lengthen
        // its scan.
        for (var i = 0; i < extraFiles; i++)
        {
            await File.WriteAllTextAsync(Path.Combine(web, $"page{i}.html"), $"<p>{i}</p>");
        }

        // The GUID keeps names distinct. A Generic vendor uses direct file access and any other
        // vendor uses Git.
        var added = await Send(new AddServiceCommandRequest
        {
            Name = $"local-{Guid.NewGuid():N}", Source = new JsonObject { ["Url"] = root }, VendorType = vendor,
            ProtocolType = vendor == VendorType.Generic ? ProtocolType.DirectFile : ProtocolType.Git, Credentials = "{}", UserInfo = Admin
        });
        Assert.Equal(HandlerResponse.ResultType.Success, added.Result);
        return added.ServiceInformation!.Id;
    }
}
