using System.Net;
using System.Text.Json.Nodes;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using Jalridex.StandIn.Services.Core;
using Jalridex.Mddso.Api.Controllers;
using Jalridex.Mddso.Api.Dtos.Project;
using Jalridex.Mddso.Api.Dtos.Remediation;
using Jalridex.Mddso.Api.Dtos.ScanInstance;
using Jalridex.Mddso.Api.Dtos.ScanPool;
using Jalridex.Mddso.Api.Dtos.ScanPool.Type;
using Jalridex.Mddso.Api.Dtos.Workflow;
using Jalridex.Mddso.Api.EventBus.Events.ScanInstance.RpcResponses;
using Jalridex.Mddso.Api.EventBus.Events.ScanPool.RpcResponses;
using Jalridex.Mddso.Api.Mediator;
using Jalridex.Mddso.Api.Mediator.Projects;
using Jalridex.Mddso.Api.Mediator.Service.AddService;
using Jalridex.Mddso.Api.Mediator.Workflows.CreateWorkflow;
using Jalridex.Mddso.Api.Mediator.Workflows.UpdateWorkflow;
using Mddso.Common.Models;
using MediatR;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;

namespace Jalridex.Mddso.Api.Tests;

/// <summary>
/// The scan-infrastructure jobs (scan pools, instances, configurations, workflows, projects, onboarding), each
/// through the started program. Licence-gated actions run from behind the policy: the controller action or the
/// MediatR request resolved from the program's own service provider.
/// </summary>
[Collection(GatewayCollection.Name)]
public sealed class ScanInfrastructureJobTests(GatewayFixture gateway)
{
    /// <summary>
    /// The API key handed to instances meant to report rules. The rule tests show that another key
    /// gets the engine's refusal and is read as an instance with no rules.
    /// </summary>
    internal const string CoreKey = "core-standin-key";

    [Fact]
    public async Task Scan_pools_are_added_updated_read_listed_asked_for_rules_and_deleted()
    {
        // The JWT serves the HTTP calls only. The POST below must come back 403 with it, which is
        // why the adds that follow call the controller action directly.
        var jwt = await gateway.Login();
        Assert.Equal(HttpStatusCode.Forbidden,
            (await gateway.Send(HttpMethod.Post, "/api/v1/scan-pools", jwt, new { name = "P", scanPoolType = 0 })).StatusCode);
        // The same add that was refused over HTTP succeeds when the action is called directly,
        // because the policy sits in front of the action and is never run here.
        var poolA = await AddPool("Pool A");
        var poolB = await AddPool("Pool B");
        // The action checks the name on its own and answers 400 for an empty one, independent of
        // the licence.
        Assert.Equal(400, Status(await Pools(c => c.AddScanPool(new AddScanPoolDto { Name = "", ScanPoolType = ScanPoolTypeDto.MdCore }))));
        // Status reads 200 both for an explicit 200 ObjectResult and for a plain returned value.
        // An unknown id gives 404 on the next line.
        Assert.Equal(200, Status(await Pools(c => c.UpdateScanPool(poolA, new UpdateScanPoolDto { Name = "Pool A2" }))));
        Assert.Equal(404, Status(await Pools(c => c.UpdateScanPool("unknown", new UpdateScanPoolDto { Name = "x" }))));

        // The shared program may already hold pools from other tests, so the list is narrowed to
        // the two added here before the names are compared in order.
        var listed = (await Get("/api/v1/scan-pools", jwt)).AsArray();
        Assert.Equal(new[] { "Pool A2", "Pool B" }, listed.Where(p => Id(p) == poolA || Id(p) == poolB).Select(p => (string)p!["name"]!));
        Assert.Equal("Pool B", (string)(await Get($"/api/v1/scan-pools/{poolB}", jwt))["name"]!);
        Assert.Equal(HttpStatusCode.NotFound, (await gateway.Send(HttpMethod.Get, "/api/v1/scan-pools/unknown", jwt)).StatusCode);

        // One instance is read with the admin key, the other through the user-agent listings.
        await AddInstance(poolA, CoreKey);
        await AddInstance(poolA, null);
        // The rules endpoint gives the rules common to the pool's instances. The rule tests show
        // that the keyed instance alone reports four rules, so the three expected here mean the
        // keyless instance lacks "Partner Upload". The order is that of the asserted list.
        var rules = (await Get($"/api/v1/scan-pools/{poolA}/rules", jwt)).AsArray().Select(r => (string)r!["name"]!);
        Assert.Equal(new[] { "MetaDefender Software Supply Chain", "Default", "Secure Build" }, rules);

        // This configuration belongs to poolA and is never deleted on its own. The final 404
        // proves that deleting the pool takes its configurations with it.
        var leftover = await gateway.PostJson("/api/v1/scan-configurations",
            new { name = "Leftover", scanPoolId = poolA, rules = new[] { "Default" }, userAgent = "mdss" }, jwt);
        Assert.Equal(HttpStatusCode.OK, (await gateway.Send(HttpMethod.Delete, $"/api/v1/scan-pools/{poolA}", jwt)).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await gateway.Send(HttpMethod.Get, $"/api/v1/scan-pools/{poolA}", jwt)).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await gateway.Send(HttpMethod.Get, $"/api/v1/scan-configurations/{Id(leftover)}", jwt)).StatusCode);
    }

    [Fact]
    public async Task Scan_instances_are_added_with_the_default_configuration_updated_read_and_deleted()
    {
        var jwt = await gateway.Login();
        var pool = await AddPool("Instances");
        // Adding the pool's first instance creates its default scan configuration, so exactly one
        // configuration is expected, holding a single rule.
        var id = await AddInstance(pool, CoreKey);
        var defaults = (await Get($"/api/v1/scan-configurations/scan-pools/{pool}", jwt)).AsArray();
        var created = Assert.Single(defaults)!;
        Assert.Equal("Default Scan Configuration", (string)created["name"]!);
        Assert.Equal(new[] { "MetaDefender Software Supply Chain" }, created["rules"]!.AsArray().Select(r => (string)r!));

        // Only the timeout is sent. It comes back serialised as a TimeSpan string, so 2 minutes
        // reads "00:02:00".
        Assert.Equal(200, Status(await Instances(c => c.UpdateScanInstance(id, new UpdateScanInstanceDto { Timeout = TimeSpan.FromMinutes(2) }))));
        var read = await Get($"/api/v1/scan-instances/{id}", jwt);
        Assert.Equal("00:02:00", (string)read["timeout"]!);
        Assert.Equal(CoreStandIn.ConfiguredUrl.TrimEnd('/').ToLowerInvariant() + "/", (string)read["url"]!);
        // An empty URL is refused with 400 by the action itself.
        Assert.Equal(400, Status(await Instances(c => c.AddScanInstance(Instance(pool, null, "")))));

        Assert.Equal(HttpStatusCode.OK, (await gateway.Send(HttpMethod.Delete, $"/api/v1/scan-instances/{id}", jwt)).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await gateway.Send(HttpMethod.Get, $"/api/v1/scan-instances/{id}", jwt)).StatusCode);
    }

    [Fact]
    public async Task Scan_configurations_are_upserted_updated_read_listed_and_deleted()
    {
        var jwt = await gateway.Login();
        var pool = await AddPool("Configurations");
        // The second post has the same name, pool and user agent, so it updates the first
        // configuration rather than adding one. The ids match and the rules are replaced by the
        // new list.
        var first = await gateway.PostJson("/api/v1/scan-configurations",
            new { name = "Build", scanPoolId = pool, rules = new[] { "Secure Build" }, userAgent = "mdss" }, jwt);
        var again = await gateway.PostJson("/api/v1/scan-configurations",
            new { name = "Build", scanPoolId = pool, rules = new[] { "Secure Build", "Default" }, userAgent = "mdss" }, jwt);
        Assert.Equal(Id(first), Id(again));
        Assert.Equal(new[] { "Secure Build", "Default" }, again["rules"]!.AsArray().Select(r => (string)r!));
        // A different user agent makes this a separate configuration on the same pool.
        var other = await gateway.PostJson("/api/v1/scan-configurations",
            new { name = "Partner", scanPoolId = pool, rules = new[] { "Partner Upload" }, userAgent = "partner" }, jwt);

        Assert.Contains((await Get("/api/v1/scan-configurations", jwt)).AsArray(), c => Id(c) == Id(other));
        // The per-pool listing is expected to hold exactly these two, Build before Partner. No
        // instance was added, so the pool has no default configuration.
        Assert.Equal(new[] { "Build", "Partner" }, (await Get($"/api/v1/scan-configurations/scan-pools/{pool}", jwt)).AsArray().Select(c => (string)c!["name"]!));
        // A PUT carrying only a name is enough to rename.
        Assert.Equal(HttpStatusCode.OK,
            (await gateway.Send(HttpMethod.Put, $"/api/v1/scan-configurations/{Id(other)}", jwt, new { name = "Partner 2" })).StatusCode);
        Assert.Equal("Partner 2", (string)(await Get($"/api/v1/scan-configurations/{Id(other)}", jwt))["name"]!);
        // An empty name with no rules and no user agent is refused with 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await gateway.Send(HttpMethod.Post, "/api/v1/scan-configurations", jwt,
            new { name = "", scanPoolId = pool, rules = Array.Empty<string>() })).StatusCode);

        Assert.Equal(HttpStatusCode.OK, (await gateway.Send(HttpMethod.Delete, $"/api/v1/scan-configurations/{Id(other)}", jwt)).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await gateway.Send(HttpMethod.Get, $"/api/v1/scan-configurations/{Id(other)}", jwt)).StatusCode);
        // A second delete of an id that is already gone answers 404, not 200.
        Assert.Equal(HttpStatusCode.NotFound, (await gateway.Send(HttpMethod.Delete, $"/api/v1/scan-configurations/{Id(other)}", jwt)).StatusCode);
    }

    [Fact]
    public async Task Workflows_are_created_updated_paged_read_and_report_the_engines_technologies()
    {
        var jwt = await gateway.Login();
        var configuration = await DefaultConfiguration("Workflows", jwt);
        var first = await CreateWorkflow("Workflow 1", configuration);
        await CreateWorkflow("Workflow 2", configuration);
        // A workflow pointing at an unknown scan configuration comes back as an Error result
        // rather than an exception.
        Assert.Equal(HandlerResponse.ResultType.Error, (await Mediate(new CreateWorkflowCommandRequest
        {
            AddWorkflowDto = Workflow("Workflow 3", "unknown"), UserInfo = Admin
        })).Result);
        // An update carrying only the description succeeds. The new value is read back at the
        // detail endpoint below.
        Assert.Equal(HandlerResponse.ResultType.Success, (await Mediate(new UpdateWorkflowCommandRequest
        {
            WorkflowId = first, UpdateWorkflowDto = new UpdateWorkflowDto { Description = "Renamed" }, UserInfo = Admin
        })).Result);

        // totalCount counts every workflow in the shared program, so only a lower bound of the two
        // made here is checked. With pageSize=1, the page must hold exactly one entry.
        var page = await Get("/api/v1/Workflows?page=2&pageSize=1", jwt);
        Assert.True((long)page["totalCount"]! >= 2);
        Assert.Single(page["entries"]!.AsArray());
        Assert.Equal("Renamed", (string)(await Get($"/api/v1/Workflows/{first}", jwt))["description"]!);
        var technologies = await Get($"/api/v1/Workflows/{first}/technologies", jwt);
        Assert.Equal([TechnologyStatusDto.Enabled, TechnologyStatusDto.Enabled, TechnologyStatusDto.Disabled],
            new[] { "metaScan", "sbom", "dlp" }.Select(t => (TechnologyStatusDto)(int)technologies[t]!));
        Assert.Equal(HttpStatusCode.NotFound, (await gateway.Send(HttpMethod.Get, "/api/v1/Workflows/unknown/technologies", jwt)).StatusCode);
    }

    [Fact]
    public async Task Projects_are_created_updated_listed_read_attached_detached_and_deleted()
    {
        var jwt = await gateway.Login();
        var configuration = await DefaultConfiguration("Projects", jwt);
        var workflow = await CreateWorkflow("Project workflow", configuration);
        // CreateProjectCommand takes the DTO positionally. Project is non-null on success, which
        // the following lines rely on for the id.
        var created = await Mediate(new CreateProjectCommand(new CreateProjectDto { Name = "Alpha", WorkflowIds = [workflow] }));
        var id = created.Project!.Id;
        // An unknown workflow id makes project creation fail with Error.
        Assert.Equal(HandlerResponse.ResultType.Error, (await Mediate(new CreateProjectCommand(new CreateProjectDto { Name = "Beta", WorkflowIds = ["unknown"] }))).Result);
        Assert.Equal(HandlerResponse.ResultType.Success, (await Mediate(new UpdateProjectCommand(id, new UpdateProjectDto { Name = "Alpha 2" }))).Result);

        Assert.Contains((await Get("/api/v1/Projects", jwt)).AsArray(), p => Id(p) == id && (string)p!["name"]! == "Alpha 2");
        // Detaching the only workflow empties workflowIds, and attaching it again restores exactly
        // that one id.
        await gateway.PostJson($"/api/v1/Projects/{id}/workflows/detach", new { ids = new[] { workflow } }, jwt);
        Assert.Empty((await Get($"/api/v1/Projects/{id}", jwt))["workflowIds"]!.AsArray());
        await gateway.PostJson($"/api/v1/Projects/{id}/workflows/attach", new { ids = new[] { workflow } }, jwt);
        Assert.Equal(new[] { workflow }, (await Get($"/api/v1/Projects/{id}", jwt))["workflowIds"]!.AsArray().Select(w => (string)w!));

        var connection = await AddConnection("project");
        await gateway.PostJson($"/api/v1/Projects/{id}/storages/attach", new { ids = new[] { connection } }, jwt);
        Assert.Equal(new[] { connection }, (await Get($"/api/v1/Projects/{id}", jwt))["storageIds"]!.AsArray().Select(w => (string)w!));
        // Attaching a storage id that does not exist is refused with 400, while the real
        // connection above attached fine.
        Assert.Equal(HttpStatusCode.BadRequest,
            (await gateway.Send(HttpMethod.Post, $"/api/v1/Projects/{id}/storages/attach", jwt, new { ids = new[] { "unknown" } })).StatusCode);
        await gateway.PostJson($"/api/v1/Projects/{id}/storages/detach", new { ids = new[] { connection } }, jwt);
        Assert.Empty((await Get($"/api/v1/Projects/{id}", jwt))["storageIds"]!.AsArray());

        Assert.Equal(HttpStatusCode.OK, (await gateway.Send(HttpMethod.Delete, $"/api/v1/Projects/{id}", jwt)).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await gateway.Send(HttpMethod.Get, $"/api/v1/Projects/{id}", jwt)).StatusCode);
    }

    [Fact]
    public async Task Onboarding_reads_the_state_accepts_the_eula_and_completes()
    {
        var jwt = await gateway.Login();
        // The state is read before any onboarding step in this test.
        var first = await Get("/api/v1/Onboarding", jwt);
        Assert.True((bool)first["hasUserConfigured"]!);
        Assert.False((bool)first["hasLicenseConfigured"]!);
        // The || fails the assert if either the EULA or onboarding is already marked done.
        Assert.False((bool)first["isEulaAgreed"]! || (bool)first["isOnboardingDone"]!);

        await gateway.PostJson("/api/v1/Onboarding/accept-eula", new { }, jwt);
        await gateway.PostJson("/api/v1/Onboarding/complete", new { }, jwt);
        // An instance and a connection are what turn the two "configured" flags true. The licence
        // flag stays false throughout.
        await AddInstance(await AddPool("Onboarding"), CoreKey);
        await AddConnection("onboarding");
        var state = await Get("/api/v1/Onboarding", jwt);
        Assert.All(new[] { "isEulaAgreed", "isOnboardingDone", "hasScanInstanceConfigured", "hasConnectionConfigured" },
            flag => Assert.True((bool)state[flag]!, flag));
        Assert.False((bool)state["hasLicenseConfigured"]!);
    }

    /// <summary>
    /// Built anew on each read from the fixture's admin id and name. It is the user passed to the
    /// MediatR requests that need one.
    /// </summary>
    internal UserInfo Admin => new() { UserId = gateway.AdminId, UserName = GatewayFixture.AdminName };

    /// <summary>
    /// The action's value is cast to AddScanPoolRpcResponse. If the add returns anything else, such
    /// as a 400 body, the cast throws and the test fails here.
    /// </summary>
    internal async Task<string> AddPool(string name) =>
        ((AddScanPoolRpcResponse)Value(await Pools(c => c.AddScanPool(new AddScanPoolDto { Name = name, ScanPoolType = ScanPoolTypeDto.MdCore }))))
        .ScanPoolId!;

    internal async Task<string> AddInstance(string pool, string? apiKey, string? url = null)
    {
        var added = await Instances(c => c.AddScanInstance(Instance(pool, apiKey, url ?? CoreStandIn.ConfiguredUrl)));
        Assert.Equal(200, Status(added));
        return ((AddScanInstanceRpcResponse)Value(added)).ScanInstanceId!;
    }

    /// <summary>
    /// Every instance here is an MdCore instance with a 30 s timeout. Passing "" as the url is how
    /// the 400 case is produced.
    /// </summary>
    internal static AddScanInstanceDto Instance(string pool, string? apiKey, string url) => new()
    {
        ScanPoolId = pool, Url = url, ApiKey = apiKey, Timeout = TimeSpan.FromSeconds(30), ScanInstanceType = ScanInstanceTypeDto.MdCore
    };

    /// <summary>
    /// Fixes the controller and result types for Act, so callers can write a plain lambda over
    /// ScanPoolsController.
    /// </summary>
    internal Task<ActionResult<RpcResponse>> Pools(Func<ScanPoolsController, Task<ActionResult<RpcResponse>>> action) => Act(action);

    internal Task<ActionResult<RpcResponse>> Instances(Func<ScanInstancesController, Task<ActionResult<RpcResponse>>> action) => Act(action);

    /// <summary>
    /// Resolves IMediator inside a scope opened by gateway.InScope, so each request gets its own
    /// scoped services. It bypasses the HTTP pipeline and with it the licence policy.
    /// </summary>
    internal Task<T> Mediate<T>(IRequest<T> request) => gateway.InScope(services => services.GetRequiredService<IMediator>().Send(request));

    /// <summary>
    /// Fails with the path, status code and body in the message on any non-success status.
    /// Otherwise it returns the body parsed as JSON.
    /// </summary>
    internal async Task<JsonNode> Get(string path, string jwt)
    {
        using var response = await gateway.Send(HttpMethod.Get, path, jwt);
        Assert.True(response.IsSuccessStatusCode, $"{path}: {(int)response.StatusCode} {await response.Content.ReadAsStringAsync()}");
        return JsonNode.Parse(await response.Content.ReadAsStringAsync())!;
    }

    /// <summary>
    /// Reads the "id" property as a string and throws if the node or the property is missing.
    /// </summary>
    internal static string Id(JsonNode? node) => (string)node!["id"]!;

    /// <summary>
    /// Actions return either an ObjectResult carrying a code or a bare value. A
    /// NotFoundObjectResult gives 404, while a bare value or an ObjectResult with no code counts as
    /// 200.
    /// </summary>
    internal static int Status(ActionResult<RpcResponse> result) => (result.Result as ObjectResult)?.StatusCode ?? 200;

    /// <summary>
    /// Takes the ObjectResult's value when there is one, otherwise the value returned directly
    /// through ActionResult&lt;T&gt;.
    /// </summary>
    private static object Value(ActionResult<RpcResponse> result) => (result.Result as ObjectResult)?.Value ?? result.Value!;

    /// <summary>A pool with one instance on the engine stand-in, and so its default configuration.</summary>
    private async Task<string> DefaultConfiguration(string poolName, string jwt)
    {
        // Single() requires the new pool to hold exactly one configuration, the default one
        // created by its first instance.
        var pool = await AddPool(poolName);
        await AddInstance(pool, CoreKey);
        return Id((await Get($"/api/v1/scan-configurations/scan-pools/{pool}", jwt)).AsArray().Single());
    }

    /// <summary>A local-folder connection, added through the licence-gated add request.</summary>
    private async Task<string> AddConnection(string name)
    {
        // Each call gets its own fresh temporary folder, so connections never share a source.
        var folder = Directory.CreateTempSubdirectory("scan-infrastructure-").FullName;
        // The GUID suffix gives each call a distinct connection name. The credentials are an empty
        // JSON object.
        var added = await Mediate(new AddServiceCommandRequest
        {
            Name = $"{name}-{Guid.NewGuid():N}", Source = new JsonObject { ["Url"] = folder }, ProtocolType = ProtocolType.DirectFile,
            VendorType = VendorType.Generic, Credentials = "{}", UserInfo = Admin
        });
        // ResponseMessage is shown when the add fails, since a failed MediatR result does not
        // throw.
        Assert.True(added.Result == HandlerResponse.ResultType.Success, added.ResponseMessage);
        return added.ServiceInformation!.Id;
    }

    private async Task<string> CreateWorkflow(string name, string scanConfigurationId)
    {
        var created = await Mediate(new CreateWorkflowCommandRequest { AddWorkflowDto = Workflow(name, scanConfigurationId), UserInfo = Admin });
        Assert.True(created.Result == HandlerResponse.ResultType.Success, created.ResponseMessage);
        // Only the id is returned. Callers either pass it on to project or update requests, or
        // discard it.
        return created.WorkflowId;
    }

    /// <summary>
    /// The description repeats the name. The blocked-file mode is Strict and the remediations are
    /// the defaults converted to their DTO.
    /// </summary>
    private static AddWorkflowDto Workflow(string name, string scanConfigurationId) => new()
    {
        Name = name,
        Description = name,
        ScanConfigurationId = scanConfigurationId,
        BlockedFileDefinition = new BlockedFileDefinitionDto { Mode = "Strict" },
        FileRemediations = FileRemediations.Default.ToFileRemediationsDto()
    };

    /// <summary>Runs a controller action as the signed-in administrator, in a scope of the program's provider.</summary>
    private Task<TResult> Act<TController, TResult>(Func<TController, Task<TResult>> action) where TController : ControllerBase =>
        gateway.InScope(services => action(gateway.Controller<TController>(services)));
}
