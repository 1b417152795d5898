/*
 * Pins down three rules behind the scan-infrastructure jobs: which configuration an add updates,
 * how a pool's common rules are formed, and what a deleted instance takes with it. It reuses the
 * job tests' helpers through a ScanInfrastructureJobTests built on the same gateway fixture, and
 * posts configurations over HTTP with the admin JWT.
 */
using System.Net;
using System.Text.Json.Nodes;
using Jalridex.StandIn.Services.Core;

namespace Jalridex.Mddso.Api.Tests;

/// <summary>
/// The rules the scan-infrastructure jobs rest on: which scan configuration an add updates, the rules common to
/// a pool's instances, and the configurations removed when an instance goes.
/// </summary>
[Collection(GatewayCollection.Name)]
public sealed class ScanInfrastructureRuleTests(GatewayFixture gateway)
{
    /// <summary>
    /// Used only for its helpers. It shares the injected gateway, so both classes drive the same
    /// program.
    /// </summary>
    private readonly ScanInfrastructureJobTests jobs = new(gateway);

    [Fact]
    public async Task A_scan_configuration_add_updates_only_the_one_with_the_same_name_pool_and_user_agent()
    {
        var jwt = await gateway.Login();
        var pool = await jobs.AddPool("Upsert");
        var other = await jobs.AddPool("Upsert other");
        var first = await Add(jwt, "Match", pool, "mdss", "Default");

        // The fields are varied one at a time: user agent "mdssc", no user agent, the name in
        // lower case and another pool. Each gives a new id, so the name is matched
        // case-sensitively.
        Assert.Equal(first, await Add(jwt, "Match", pool, "mdss", "Default"));
        Assert.NotEqual(first, await Add(jwt, "Match", pool, "mdssc", "Default"));
        Assert.NotEqual(first, await Add(jwt, "Match", pool, null, "Default"));
        Assert.NotEqual(first, await Add(jwt, "match", pool, "mdss", "Default"));
        Assert.NotEqual(first, await Add(jwt, "Match", other, "mdss", "Default"));
        // Rules are compared in order: the same rules reordered update the configuration.
        await Add(jwt, "Match", pool, "mdss", "Secure Build", "Default");
        Assert.Equal(first, await Add(jwt, "Match", pool, "mdss", "Default", "Secure Build"));

        // The stored rules follow the most recent add, so the last order sent wins.
        var stored = (await jobs.Get($"/api/v1/scan-configurations/{first}", jwt))["rules"]!.AsArray().Select(r => (string)r!);
        Assert.Equal(new[] { "Default", "Secure Build" }, stored);
        // Four configurations are on the pool: Match/mdss, Match/mdssc, Match with no agent, and
        // match/mdss. The one on the other pool is not counted, and no instance was added, so
        // there is no default configuration.
        Assert.Equal(4, (await jobs.Get($"/api/v1/scan-configurations/scan-pools/{pool}", jwt)).AsArray().Count);
    }

    [Fact]
    public async Task Rules_common_to_a_pool_skip_unreachable_instances_and_are_emptied_by_an_instance_with_none()
    {
        var jwt = await gateway.Login();
        var pool = await jobs.AddPool("Common rules");
        // Port 9 on loopback answers no engine requests. With this as the only instance, reading
        // the rules fails with 400.
        await jobs.AddInstance(pool, null, "http://127.0.0.1:9/");
        using (var unreachable = await gateway.Send(HttpMethod.Get, $"/api/v1/scan-pools/{pool}/rules", jwt))
        {
            Assert.Equal(HttpStatusCode.BadRequest, unreachable.StatusCode);
        }

        await jobs.AddInstance(pool, ScanInfrastructureJobTests.CoreKey);
        Assert.Equal(new[] { "MetaDefender Software Supply Chain", "Default", "Secure Build", "Partner Upload" }, await Rules(pool, jwt));

        // A wrong key gets the engine's refusal, read as an instance with no rules.
        await jobs.AddInstance(pool, "wrong-key");
        // Intersecting with an empty list leaves nothing, whatever the other instances report.
        Assert.Empty(await Rules(pool, jwt));
    }

    [Fact]
    public async Task Deleting_an_instance_removes_the_configurations_whose_rule_the_remaining_instances_lack()
    {
        var jwt = await gateway.Login();
        var pool = await jobs.AddPool("Cleanup");
        var withKey = await jobs.AddInstance(pool, ScanInfrastructureJobTests.CoreKey);
        // Once the pool has the default configuration, an instance without its rule is refused.
        Assert.Equal(400, ScanInfrastructureJobTests.Status(await jobs.Instances(c =>
            c.AddScanInstance(ScanInfrastructureJobTests.Instance(pool, "wrong-key", CoreStandIn.ConfiguredUrl)))));
        // The keyless instance is accepted, so it carries the default configuration's rule, though
        // it lacks "Partner Upload".
        await jobs.AddInstance(pool, null);
        // Partner needs "Partner Upload", which only the keyed instance has. Build needs "Secure
        // Build", which both instances have.
        await Add(jwt, "Partner", pool, "partner", "Partner Upload");
        await Add(jwt, "Build", pool, "mdss", "Secure Build");

        // With the keyed instance gone, only the keyless one is left. Partner loses its rule and
        // is removed, while the default configuration and Build remain.
        Assert.Equal(HttpStatusCode.OK, (await gateway.Send(HttpMethod.Delete, $"/api/v1/scan-instances/{withKey}", jwt)).StatusCode);
        var left = (await jobs.Get($"/api/v1/scan-configurations/scan-pools/{pool}", jwt)).AsArray().Select(c => (string)c!["name"]!);
        Assert.Equal(new[] { "Default Scan Configuration", "Build" }, left);
    }

    /// <summary>
    /// A null userAgent is sent as a JSON null, the case the upsert test treats as a distinct
    /// agent.
    /// </summary>
    private async Task<string> Add(string jwt, string name, string pool, string? userAgent, params string[] rules) =>
        ScanInfrastructureJobTests.Id(await gateway.PostJson("/api/v1/scan-configurations", new { name, scanPoolId = pool, rules, userAgent }, jwt));

    private async Task<IEnumerable<string>> Rules(string pool, string jwt) =>
        (await jobs.Get($"/api/v1/scan-pools/{pool}/rules", jwt)).AsArray().Select(r => (string)r!["name"]!);
}
