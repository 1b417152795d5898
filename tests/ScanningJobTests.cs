using System.IO.Compression;
using System.Security.Claims;
using System.Net;
using System.Text.Json.Nodes;
using jalridex.mdss.eventbus.common;
using Jalridex.Mddso.Api.Controllers;
using Jalridex.Mddso.Api.Dtos.Jobs;
using Jalridex.Mddso.Api.Dtos.ScanInstance;
using Jalridex.Mddso.Api.Dtos.ScanPool;
using Jalridex.Mddso.Api.Dtos.ScanPool.Type;
using Jalridex.Mddso.Api.EventBus.Events.ScanPool.RpcResponses;
using jalridex.mdss.core.infrastructure;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Jalridex.Mddso.Api.Mediator;
using Jalridex.Mddso.Api.Mediator.Jobs.CreateScheduledJob;
using Jalridex.Mddso.Api.Mediator.Jobs.StartJob;
using Jalridex.Mddso.Api.Mediator.Scans.StartScan;
using Jalridex.Mddso.Api.Mediator.Service.AddService;
using Mddso.Common.Models;
using MediatR;
using Microsoft.Extensions.DependencyInjection;

namespace Jalridex.Mddso.Api.Tests;

/// <summary>
/// The scanning jobs, each through the started program; the licence-gated starts go through the MediatR
/// requests the program registers (the licence stand-in always refuses).
/// </summary>
[Collection(GatewayCollection.Name)]
public sealed class ScanningJobTests(GatewayFixture gateway)
{
    private static readonly UserInfo Admin = new() { UserId = "admin", UserName = GatewayFixture.AdminName };

    [Fact]
    public async Task Scan_now_scans_two_repositories_and_lists_their_results()
    {
        var jwt = await gateway.Login();
        var storageId = await AddConnection();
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

        var web = await Finished(viaScans.ScanIds!.Single()!, jwt);
        var api = await Finished(viaJobs.JobIds.Single(), jwt);
        Assert.Contains(web["scanStatus"]!.ToString(), new[] { "Completed", "9" });
        Assert.Contains(api["scanStatus"]!.ToString(), new[] { "Completed", "9" });

        var files = await Get($"/api/v1/Scans/{viaScans.ScanIds!.Single()}/files?page=0&pageSize=10", jwt);
        Assert.Contains("package.json", files.ToJsonString());

        var unknown = await Send(new StartJobCommandRequest
        {
            Dto = new StartJobDto { Targets = [new JobTargetDto { StorageId = "no-such-connection", RepositoryId = "x" }] },
            UserInfo = Admin
        });
        Assert.Equal(HandlerResponse.ResultType.Error, unknown.Result);
    }

    /// <summary>
    /// A scan pool with one instance on the engine stand-in (which adds the default scan configuration),
    /// through the controller actions the program builds, once per run.
    /// </summary>
    private async Task EnsureEngine()
    {
        lock (EngineLock)
        {
            engine ??= gateway.InScope(async services =>
            {
                var pools = Controller<ScanPoolsController>(services);
                var pool = (await pools.AddScanPool(new AddScanPoolDto { Name = $"pool-{Guid.NewGuid():N}", ScanPoolType = ScanPoolTypeDto.MdCore }))
                    .Result as ObjectResult;
                var poolId = ((AddScanPoolRpcResponse)pool!.Value!).ScanPoolId!;
                var instances = Controller<ScanInstancesController>(services);
                var added = await instances.AddScanInstance(new AddScanInstanceDto
                {
                    ScanPoolId = poolId, Url = (Environment.GetEnvironmentVariable("CORE_STANDIN_URL") ?? "http://127.0.0.1:5182") + "/",
                    ApiKey = Environment.GetEnvironmentVariable("CORE_STANDIN_APIKEY") ?? "core-standin-key", Timeout = TimeSpan.FromSeconds(30),
                    ScanInstanceType = ScanInstanceTypeDto.MdCore
                });
                Assert.IsType<OkObjectResult>(added.Result);
                return poolId;
            });
        }

        await engine;
    }

    private static readonly object EngineLock = new();
    private static Task<string>? engine;

    internal static T Controller<T>(IServiceProvider services) where T : ControllerBase
    {
        var controller = ActivatorUtilities.CreateInstance<T>(services);
        controller.ControllerContext = new ControllerContext
        {
            HttpContext = new DefaultHttpContext
            {
                RequestServices = services,
                User = new ClaimsPrincipal(new ClaimsIdentity(
                    [new Claim(ClaimTypes.NameIdentifier, Admin.UserId), new Claim(ClaimTypes.Name, Admin.UserName)], "test"))
            }
        };
        return controller;
    }

    internal async Task<TResponse> Send<TResponse>(IRequest<TResponse> request) =>
        await gateway.InScope(services => services.GetRequiredService<IMediator>().Send(request));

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
    /// requirements.txt) and "api" (a .csproj and a requirements.txt).
    /// </summary>
    internal async Task<string> AddConnection()
    {
        await EnsureEngine();
        var root = Directory.CreateTempSubdirectory("scanning-source-").FullName;
        var web = Directory.CreateDirectory(Path.Combine(root, "web")).FullName;
        var api = Directory.CreateDirectory(Path.Combine(root, "api")).FullName;
        await File.WriteAllTextAsync(Path.Combine(web, "package.json"),
            """{"name":"web","dependencies":{"left-pad":"^1.3.0","express":"4.18.2"}}""");
        await File.WriteAllTextAsync(Path.Combine(web, "index.js"), "console.log('hi');\n");
        using (var zip = ZipFile.Open(Path.Combine(web, "bundle.zip"), ZipArchiveMode.Create))
        {
            await using var entry = zip.CreateEntry("requirements.txt").Open();
            await entry.WriteAsync("requests==2.31.0\nflask==3.0.0\n"u8.ToArray());
        }

        await File.WriteAllTextAsync(Path.Combine(api, "Api.csproj"),
            """<Project><ItemGroup><PackageReference Include="Serilog" Version="4.0.0" /></ItemGroup></Project>""");
        await File.WriteAllTextAsync(Path.Combine(api, "requirements.txt"), "django==5.0.1\n");

        var added = await Send(new AddServiceCommandRequest
        {
            Name = $"local-{Guid.NewGuid():N}", Source = new JsonObject { ["Url"] = root }, VendorType = VendorType.Generic,
            ProtocolType = ProtocolType.DirectFile, Credentials = "{}", UserInfo = Admin
        });
        Assert.Equal(HandlerResponse.ResultType.Success, added.Result);
        return added.ServiceInformation!.Id;
    }
}
