/*
 * Tests the rules behind webhook signatures, event-route parameters, cross-domain transfer
 * progress, CVE comparison and monitored-file scheduling. The signature checker, route parser,
 * step builder, transfer DTO and diff service are called directly. The signature headers and
 * monitored-file grouping are tested end to end through the gateway's HTTP client and its scoped
 * services. The fixed Body is the payload signed in both the direct and the HTTP signature tests.
 */
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Jalridex.Mddso.Api.Dtos.Scan;
using Jalridex.Mddso.Api.Helpers.Authentication;
using Jalridex.Mddso.Api.Models;
using Jalridex.Mddso.Api.MonitoredFiles;
using Mddso.Common.Data.Entities;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;

namespace Jalridex.Mddso.Api.Tests;

/// <summary>
/// The rules the webhook, cross-domain and monitored-file jobs rest on.
/// </summary>
[Collection(GatewayCollection.Name)]
public sealed class WebhookAndTransferRuleTests(GatewayFixture gateway)
{
    private const string Secret = "webhook-secret";
    private static readonly byte[] Body = """{"ref":"refs/heads/main"}"""u8.ToArray();
    /// <summary>
    /// Hex is the lowercase hex HMAC-SHA256 of Body keyed with Secret, which is the bare form each
    /// prefix case builds on.
    /// </summary>
    private static readonly string Hex = Convert.ToHexString(HMACSHA256.HashData(Encoding.UTF8.GetBytes(Secret), Body)).ToLowerInvariant();

    /// <summary>
    /// The prefix "sha256=" counts in either case or may be left out, but "sha1=" fails. A wrong
    /// secret, or a signature cut short by its last two hex characters (one byte), fails whatever
    /// the prefix.
    /// </summary>
    [Theory]
    [InlineData("sha256=", true)]
    [InlineData("SHA256=", true)]
    [InlineData("", true)]
    [InlineData("sha1=", false)]
    public void A_body_signature_is_hex_hmac_sha256_with_or_without_its_prefix(string prefix, bool valid)
    {
        var helper = new HmacAuthHelper();
        Assert.Equal(valid, helper.VerifyBodySignature(Secret, Body, prefix + Hex, NullLogger.Instance));
        Assert.False(helper.VerifyBodySignature("other-secret", Body, prefix + Hex, NullLogger.Instance));
        Assert.False(helper.VerifyBodySignature(Secret, Body, prefix + Hex[..^2], NullLogger.Instance));
    }

    [Fact]
    public async Task The_older_signature_header_counts_only_with_a_sha256_prefix()
    {
        var peers = new CrossDomainJobTests(gateway);
        var key = await peers.ApiKey();
        // The route names a workflow that does not exist, so a request that passes authentication
        // ends in 400 rather than 401.
        var route = await peers.Route("no-workflow", "no-service");
        // The signature is keyed with the peer's API key, not with Secret.
        var signature = Convert.ToHexString(HMACSHA256.HashData(Encoding.UTF8.GetBytes(key), Body)).ToLowerInvariant();

        // Signed: past authentication, the unknown workflow is refused (400); unsigned: 401.
        Assert.Equal(HttpStatusCode.BadRequest, await Hook(route, "X-Hub-Signature-256", signature));
        Assert.Equal(HttpStatusCode.BadRequest, await Hook(route, "X-Hub-Signature", "sha256=" + signature));
        // The older header is accepted only with the "sha256=" prefix. The same digest under
        // "sha1=" is refused as unauthenticated.
        Assert.Equal(HttpStatusCode.Unauthorized, await Hook(route, "X-Hub-Signature", "sha1=" + signature));
        // The route decodes to just two segments, so a valid signature still gets 401.
        Assert.Equal(HttpStatusCode.Unauthorized, await Hook(Convert.ToBase64String("a/b"u8.ToArray()), "X-Hub-Signature-256", signature));
    }

    /// <summary>
    /// The parameter decodes to workflow/service/user. The user keeps any further slashes, as
    /// "user/extra" shows. Fewer than three parts, or any empty part, yields null, and so does text
    /// that is not base64 or an empty string.
    /// </summary>
    [Theory]
    [InlineData("wf/svc/user", "wf", "svc", "user")]
    [InlineData("wf/svc/user/extra", "wf", "svc", "user/extra")]
    [InlineData("wf/svc", null, null, null)]
    [InlineData("wf/svc/", null, null, null)]
    [InlineData("/svc/user", null, null, null)]
    [InlineData("wf//user", null, null, null)]
    public void A_route_parameter_is_base64_of_workflow_service_and_user(string decoded, string? workflow, string? service, string? user)
    {
        var parsed = EventBasedScanRouteParameter.Create(Convert.ToBase64String(Encoding.UTF8.GetBytes(decoded)));
        Assert.Equal(workflow, parsed?.WorkflowId);
        Assert.Equal(service, parsed?.ServiceId);
        Assert.Equal(user, parsed?.UserId);
        Assert.Null(EventBasedScanRouteParameter.Create("not base64!"));
        Assert.Null(EventBasedScanRouteParameter.Create(""));
    }

    [Fact]
    public void Transfer_steps_before_the_current_one_are_completed_and_sent_bytes_stop_at_the_size()
    {
        // Failing at HighsideUpload, the third of six steps, marks the two before it Completed,
        // that step Failed, and the three after it NotStarted.
        var steps = CrossDomainLogStep.HighsideUpload.BuildSteps(CrossDomainLogStatus.Failed);
        Assert.Equal(
            [CrossDomainLogStatus.Completed, CrossDomainLogStatus.Completed, CrossDomainLogStatus.Failed, CrossDomainLogStatus.NotStarted,
                CrossDomainLogStatus.NotStarted, CrossDomainLogStatus.NotStarted],
            steps.Select(s => s.Status));
        // A step value outside the known steps leaves every step NotStarted.
        Assert.All(((CrossDomainLogStep)42).BuildSteps(CrossDomainLogStatus.Ongoing), s => Assert.Equal(CrossDomainLogStatus.NotStarted, s.Status));

        var status = new CrossDomainTransferStatus
        {
            Step = CrossDomainLogStep.ReceiveFileStream, StepStatus = CrossDomainLogStatus.Ongoing, Size = 10, ChunkSize = 4,
            ChunksDone = 3, CloneBytesDone = 5, CloneBytesTotal = 7
        }.ToDto();
        Assert.Equal(15, status.BytesDone);
        Assert.Equal(17, status.BytesTotal);
    }

    [Fact]
    public void The_cve_delta_is_what_the_newer_scan_adds_ignoring_case()
    {
        // The first list is the older scan. "cve-2" matches "CVE-2", so only CVE-1 is resolved.
        // "CVE-3" and "cve-3" collapse into the first spelling.
        var delta = new ScanComparisonService().Diff(["CVE-1", "cve-2"], ["CVE-2", "CVE-3", "cve-3"]);
        Assert.Equal(["CVE-3"], delta.NewCves);
        Assert.Equal(["CVE-1"], delta.ResolvedCves);
        // A null older list counts every CVE in the newer scan as new.
        Assert.Equal(["CVE-9"], new ScanComparisonService().Diff(null!, ["CVE-9"]).NewCves);
    }

    [Fact]
    public async Task A_group_is_due_when_one_member_is_due_and_disabled_files_wait()
    {
        var scanning = new ScanningJobTests(gateway);
        await scanning.AddConnection();
        var jwt = await gateway.Login();
        var files = new MonitoredFilesJobTests(gateway);
        // A fresh group id keeps files left by other tests out of this group.
        var group = $"due-{Guid.NewGuid():N}";
        var first = (await files.Upload(jwt, "a.txt", Guid.NewGuid().ToString(), new() { ["groupId"] = group }))["id"]!.GetValue<string>();
        var second = (await files.Upload(jwt, "b.txt", Guid.NewGuid().ToString(), new() { ["groupId"] = group }))["id"]!.GetValue<string>();
        var off = (await files.Upload(jwt, "c.txt", Guid.NewGuid().ToString(), new() { ["groupId"] = $"off-{group}" }))["id"]!.GetValue<string>();

        // Never scanned: a new interval counts from now, and a non-positive one is the one-day default.
        var reset = await gateway.PostJson($"/api/v1/monitored-files/{off}/interval", new { intervalMinutes = -5 }, jwt);
        Assert.Equal(1440, reset["rescanIntervalMinutes"]!.GetValue<int>());
        Assert.InRange(reset["nextRunAt"]!.GetValue<DateTime>() - DateTime.UtcNow, TimeSpan.FromMinutes(1439), TimeSpan.FromMinutes(1440));
        await gateway.PostJson($"/api/v1/monitored-files/{off}/enabled", new { enabled = false }, jwt);

        // Only first and off are made due. second is due only through its group with first.
        await gateway.InScope(async services =>
        {
            var repository = services.GetRequiredService<IMonitoredFileRepository>();
            foreach (var id in new[] { first, off })
            {
                var file = (await repository.GetById(id))!;
                file.NextRunAt = DateTime.UtcNow.AddMinutes(-1);
                await repository.Update(file);
            }

            return 0;
        });

        // The wait ends once first and second each have exactly one run. A shared ScanId shows the
        // whole group went into one scan.
        var runs = await MonitoredFilesJobTests.Eventually(() => gateway.InScope(async services =>
        {
            var repository = services.GetRequiredService<IMonitoredFileRepository>();
            var ofFirst = await repository.GetLatestRuns(first, 5);
            var ofSecond = await repository.GetLatestRuns(second, 5);
            return ofFirst.Count == 1 && ofSecond.Count == 1 ? new[] { ofFirst[0], ofSecond[0] } : null;
        }));
        Assert.Equal(runs[0].ScanId, runs[1].ScanId);
        // The wait gives the scheduler time to pick up off, which is due but disabled, so an empty
        // run list means it was skipped.
        await Task.Delay(TimeSpan.FromSeconds(3));
        Assert.Empty(await gateway.InScope(services => services.GetRequiredService<IMonitoredFileRepository>().GetLatestRuns(off, 5)));
    }

    /// <summary>
    /// The POST carries the exact Body bytes that were signed and only the one header given, and it
    /// returns just the status code.
    /// </summary>
    private async Task<HttpStatusCode> Hook(string route, string header, string signature)
    {
        using var request = new HttpRequestMessage(HttpMethod.Post, $"/api/v1/webhook/hmac/{route}")
        {
            Content = new ByteArrayContent(Body) { Headers = { ContentType = new("application/json") } }
        };
        request.Headers.Add(header, signature);
        using var response = await gateway.Client.SendAsync(request);
        return response.StatusCode;
    }
}
