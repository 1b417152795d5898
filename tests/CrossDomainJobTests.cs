/*
 * Drives four cross-domain areas through one running program acting as a highside: scans started
 * by webhooks, cross-domain configuration, an inbound bundle stream, and the live SignalR log
 * feed. Set-up behind the licence policy goes through MediatR with the ScanningJobTests helpers,
 * while the endpoints under test are called over HTTP. Connection creates DirectFile services on
 * temporary folders. ApiKey gives the shared peer user a new key on each call and replaces the
 * previous one. Notify and MapLowsideStorage send a lowside's configuration notice and then map it
 * to a highside storage. User caches one creation task in a static field, so every test uses the
 * same peer user.
 */
using System.IO.Compression;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using Jalridex.Mddso.Api.Dtos.Remediation;
using Jalridex.Mddso.Api.Dtos.Workflow;
using Jalridex.Mddso.Api.Hubs;
using Jalridex.Mddso.Api.Mediator;
using Jalridex.Mddso.Api.Mediator.ApiKey.AddApiKey;
using Jalridex.Mddso.Api.Mediator.ApiKey.GenerateApiKey;
using Jalridex.Mddso.Api.Mediator.ApiKey.GetApiKeyId;
using Jalridex.Mddso.Api.Mediator.ApiKey.UpdateApiKey;
using Jalridex.Mddso.Api.Mediator.Lowside.StartCrossDomainTransfer;
using Jalridex.Mddso.Api.Mediator.Service.AddService;
using Jalridex.Mddso.Api.Mediator.Workflows.CreateWorkflow;
using Jalridex.Mddso.Api.Models;
using jalridex.mdss.eventbus.common;
using Mddso.Common.Data.Entities;
using Mddso.Common.Models;
using Mddso.Common.Services.Classes;
using Mddso.Common.Services.Interfaces;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;

namespace Jalridex.Mddso.Api.Tests;

/// <summary>
/// Webhook scans (36), cross-domain configuration (37), the highside's inbound transfer (38) and the monitoring
/// feed (39), through the started program. The licence-gated set-up (API keys, connections, workflows) goes through
/// the MediatR requests of the program's own service provider. The program here is one instance: it plays the
/// highside a lowside peer streams to (the lowside half's own two-instance run is in the README).
/// </summary>
[Collection(GatewayCollection.Name)]
public sealed class CrossDomainJobTests(GatewayFixture gateway)
{
    private static readonly UserInfo Admin = GatewayFixture.AdminInfo;

    /// <summary>
    /// A ScanningJobTests over the same fixture, used for its MediatR and GET helpers and its
    /// connection set-up.
    /// </summary>
    private readonly ScanningJobTests scanning = new(gateway);

    [Fact]
    public async Task Signed_github_push_and_jfrog_artifact_webhooks_start_scans()
    {
        // Runs the scanning tests' connection set-up before this test adds its own webhook
        // services.
        await scanning.AddConnection();
        var jwt = await gateway.Login();
        // This one key is both the HMAC secret for the signed push and the ApiKey header for the
        // artifact hook.
        var key = await ApiKey();
        // The source folder gets a "web" folder with requirements.txt and a "libs-release" folder
        // with app.csproj, matching the repository name in the push body and the repo_key and path
        // in the artifact body.
        var source = Directory.CreateTempSubdirectory("webhook-source-").FullName;
        await File.WriteAllTextAsync(Path.Combine(Directory.CreateDirectory(Path.Combine(source, "web")).FullName, "requirements.txt"), "django==5.0.1\n");
        await File.WriteAllTextAsync(Path.Combine(Directory.CreateDirectory(Path.Combine(source, "libs-release")).FullName, "app.csproj"), "<Project />");
        var github = await Connection("github", source, VendorType.GitHub);
        var jfrog = await Connection("jfrog", source, VendorType.Jfrog);
        // Uses the id of the first listed scan configuration for the workflow.
        var configuration = (await scanning.Get("/api/v1/scan-configurations", jwt)).AsArray()[0]!["id"]!.GetValue<string>();
        // The workflow blocks only malicious content and takes the default remediations; its id
        // becomes part of each webhook route.
        var workflow = (await scanning.Send(new CreateWorkflowCommandRequest
        {
            UserInfo = Admin,
            AddWorkflowDto = new AddWorkflowDto
            {
                Name = $"hooks-{Guid.NewGuid():N}", Description = "webhooks", ScanConfigurationId = configuration,
                BlockedFileDefinition = new BlockedFileDefinitionDto
                {
                    Mode = "Configurable",
                    Configuration = new ConfigurableBlockedFileSettingsDto { BlockMaliciousContent = true, BlockSensitiveData = false, BlockVulnerabilities = false }
                },
                FileRemediations = FileRemediations.Default.ToFileRemediationsDto()
            }
        })).WorkflowId;

        var push = """{"ref":"refs/heads/main","repository":{"name":"web","full_name":"acme/web","owner":{"login":"acme"}}}""";
        // The signature is "sha256=" followed by the lowercase hex HMAC-SHA256 of the exact body
        // bytes, keyed with the API key.
        var signature = "sha256=" + Convert.ToHexString(HMACSHA256.HashData(Encoding.UTF8.GetBytes(key), Encoding.UTF8.GetBytes(push))).ToLowerInvariant();
        // The signed hook's path is "hmac/" plus the Base64 route, and a matching signature gives
        // 200.
        Assert.Equal(HttpStatusCode.OK, await Hook($"hmac/{await Route(workflow, github)}", push, ("X-Hub-Signature-256", signature)));
        // Changing "main" to "dev" changes the body, so the same signature no longer matches and
        // the answer is 401.
        Assert.Equal(HttpStatusCode.Unauthorized, await Hook($"hmac/{await Route(workflow, github)}", push.Replace("main", "dev"), ("X-Hub-Signature-256", signature)));

        var artifact = """{"domain":"artifact","event_type":"deployed","data":{"repo_key":"libs-release","path":"app.csproj"}}""";
        // The artifact hook authenticates with the ApiKey header instead of a signature, so its
        // path has no hmac prefix.
        Assert.Equal(HttpStatusCode.OK, await Hook(await Route(workflow, jfrog), artifact, ("ApiKey", key)));
        // A repo_key with no matching folder under the source is refused with 400.
        Assert.Equal(HttpStatusCode.BadRequest, await Hook(await Route(workflow, jfrog), artifact.Replace("libs-release", "libs-none"), ("ApiKey", key)));

        // Both service ids appear in the first 100 scans, so each accepted hook started a scan.
        var scans = (await scanning.Get("/api/v1/Scans?page=0&pageSize=100", jwt)).ToJsonString();
        Assert.Contains(github, scans);
        Assert.Contains(jfrog, scans);
    }

    [Fact]
    public async Task Cross_domain_configurations_are_set_listed_and_removed_and_the_highside_is_told()
    {
        var jwt = await gateway.Login();
        const string configs = "/api/v1/cross-domain";
        // Enabling the highside role succeeds.
        Assert.Equal(HttpStatusCode.OK, (await gateway.Send(HttpMethod.Put, $"{configs}/global-config/highside", jwt, new { pushBehaviour = 0, enabled = true })).StatusCode);
        Assert.True((await scanning.Get($"{configs}/global-config/highside", jwt))["configuration"]!["enabled"]!.GetValue<bool>());
        var lowside = new { highsideAddress = "http://localhost:1", authorizationToken = "token", enabled = true };
        // Setting a lowside while the highside is enabled is refused with 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await gateway.Send(HttpMethod.Put, $"{configs}/global-config/lowside", jwt, lowside)).StatusCode);
        // Disabling the highside clears that refusal; enabled then reads false.
        await gateway.PostJson($"{configs}/global-config/highside/disable", new { }, jwt);
        Assert.False((await scanning.Get($"{configs}/global-config/highside", jwt))["configuration"]!["enabled"]!.GetValue<bool>());
        // The same lowside request now gets past the role check and fails only because nothing
        // answers at localhost port 1.
        using (var unreachable = await gateway.Send(HttpMethod.Put, $"{configs}/global-config/lowside", jwt, lowside))
        {
            Assert.Contains("could not be reached", await unreachable.Content.ReadAsStringAsync());
        }

        // A lowside storage configuration is added, updated, listed and deleted, and a second
        // delete of the same id is 404.
        var storage = await Connection("low", Directory.CreateTempSubdirectory("lowside-").FullName, VendorType.Generic);
        var added = await gateway.PostJson($"{configs}/storage-config/lowside", new { storageId = storage }, jwt);
        var id = added["configurationId"]!.GetValue<string>();
        Assert.Equal(HttpStatusCode.OK, (await gateway.Send(HttpMethod.Put, $"{configs}/storage-config/lowside/{id}", jwt, new { storageId = storage })).StatusCode);
        Assert.Contains(storage, (await scanning.Get($"{configs}/storage-config/lowside", jwt)).ToJsonString());
        Assert.Equal(HttpStatusCode.OK, (await gateway.Send(HttpMethod.Delete, $"{configs}/storage-config/lowside/{id}", jwt)).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await gateway.Send(HttpMethod.Delete, $"{configs}/storage-config/lowside/{id}", jwt)).StatusCode);

        // The lowside name has a GUID suffix so the later single-notification lookup cannot match
        // an earlier run's notice.
        var mapped = await MapLowsideStorage($"peer-{Guid.NewGuid():N}", Directory.CreateTempSubdirectory("highside-").FullName, jwt);
        Assert.Equal(HttpStatusCode.OK, (await gateway.Send(HttpMethod.Put, $"{configs}/storage-config/highside/{mapped.ConfigurationId}", jwt,
            new { storageName = "renamed" })).StatusCode);
        Assert.Contains("renamed", (await scanning.Get($"{configs}/storage-config/highside", jwt)).ToJsonString());
        // An updated notice (changeType 1) for the mapped lowside name removes the mapping from
        // the highside list, yet deleting it by id still answers 200.
        await Notify(mapped.LowsideName, 1);
        Assert.DoesNotContain(mapped.ConfigurationId, (await scanning.Get($"{configs}/storage-config/highside", jwt)).ToJsonString());
        Assert.Equal(HttpStatusCode.OK, (await gateway.Send(HttpMethod.Delete, $"{configs}/storage-config/highside/{mapped.ConfigurationId}", jwt)).StatusCode);
    }

    [Fact]
    public async Task A_bundle_streamed_by_the_lowside_is_forwarded_to_the_mapped_storage_and_logged()
    {
        var jwt = await gateway.Login();
        // The highside role has to be enabled for the stream to be accepted.
        Assert.Equal(HttpStatusCode.OK, (await gateway.Send(HttpMethod.Put, "/api/v1/cross-domain/global-config/highside", jwt,
            new { pushBehaviour = 0, enabled = true })).StatusCode);
        var folder = Directory.CreateTempSubdirectory("highside-store-").FullName;
        // The returned ApiKey is the peer user's current key, which the stream sends in its ApiKey
        // header.
        var mapped = await MapLowsideStorage($"low-{Guid.NewGuid():N}", folder, jwt);

        using var bundle = new MemoryStream();
        // The archive must be disposed before bundle.ToArray(), because disposing writes the zip's
        // central directory; leaveOpen keeps the MemoryStream readable after that.
        using (var zip = new ZipArchive(bundle, ZipArchiveMode.Create, leaveOpen: true))
        await using (var entry = zip.CreateEntry("requirements.txt").Open())
        {
            await entry.WriteAsync("requests==2.31.0\n"u8.ToArray());
        }

        var transmission = Guid.NewGuid().ToString();
        // A known lowside storage name is accepted with 200, and an unknown one is 404.
        Assert.Equal(HttpStatusCode.OK, await Stream(mapped.LowsideName, transmission, bundle.ToArray(), mapped.ApiKey));
        Assert.Equal(HttpStatusCode.NotFound, await Stream("no-such-storage", Guid.NewGuid().ToString(), bundle.ToArray(), mapped.ApiKey));

        // The file lands under the folder, in the repository name given in X-Repository-Name
        // ("web").
        var stored = Path.Combine(folder, "web", "requirements.txt");
        // The file is polled for, because forwarding to storage can finish after the response has
        // been sent.
        await MonitoredFilesJobTests.Eventually(() => Task.FromResult(File.Exists(stored) ? stored : null));
        Assert.Equal("requests==2.31.0\n", await File.ReadAllTextAsync(stored));
        var logs = (await scanning.Get("/api/v1/cross-domain/logs", jwt)).ToJsonString();
        // The transmission id from the request header shows up in the cross-domain log.
        Assert.Contains(transmission, logs);

        // The lowside half refuses to send while this instance is a highside.
        var refused = await scanning.Send(new StartCrossDomainTransferCommandRequest
        {
            StorageId = mapped.StorageId, RepositoryId = "web", RepositoryName = "web", Reference = "main", Organization = "",
            TransmissionId = Guid.NewGuid().ToString()
        });
        // The lowside-side transfer is refused while this instance holds the highside role.
        Assert.NotEqual(HandlerResponse.ResultType.Success, refused.Result);
    }

    [Fact]
    public async Task The_live_feed_pushes_log_pages_and_pages_through_them()
    {
        var jwt = await gateway.Login();
        await gateway.InScope(async services =>
        {
            var tracker = services.GetRequiredService<ICrossDomainTransferTracker>();
            // PageSize + 1 successes make sure there is a second page.
            for (var i = 0; i < CrossDomainLogsBroadcaster.PageSize + 1; i++)
            {
                await tracker.LogSuccess(new CrossDomainLogContext
                {
                    TransmissionId = Guid.NewGuid().ToString(), StorageId = Guid.NewGuid().ToString(), StorageName = "feed", RepositoryName = "feed"
                },
                    CrossDomainLogStep.ReceiveFileStream);
            }

            // Returns 0 only because InScope needs a result.
            return 0;
        });

        // An unbounded channel keeps every pushed page, so none is lost between reads.
        var pages = System.Threading.Channels.Channel.CreateUnbounded<CrossDomainLogsPageDto>();
        await using var feed = new HubConnectionBuilder()
            .WithUrl(new Uri(gateway.Client.BaseAddress!, "/api/v1/hubs/cross-domain-transfer"), options =>
            {
                // The handler comes from the in-memory test server, and LongPolling is used
                // because it needs only ordinary HTTP requests through that handler.
                options.HttpMessageHandlerFactory = _ => gateway.Factory.Server.CreateHandler();
                options.Transports = Microsoft.AspNetCore.Http.Connections.HttpTransportType.LongPolling;
                // The JWT is sent as access_token, which the selector reads only under
                // /api/v1/hubs, and this hub is under that path.
                options.AccessTokenProvider = () => Task.FromResult<string?>(jwt);
            })
            .Build();
        feed.On<CrossDomainLogsPageDto>(CrossDomainTransferHub.LogsPageUpdated, page => pages.Writer.TryWrite(page));
        await feed.StartAsync();

        // Subscribing makes the hub push the first page.
        await feed.InvokeAsync("SubscribeToLogsBroadcast");
        var first = await pages.Reader.ReadAsync(new CancellationTokenSource(TimeSpan.FromSeconds(20)).Token);
        // The first page is full and reports a next page, because of the extra entry logged above.
        Assert.Equal(CrossDomainLogsBroadcaster.PageSize, first.Logs.Count);
        Assert.True(first.HasNextPage);
        // Next skips pages pushed by other log activity until one has a previous page, meaning the
        // move forward took effect.
        await feed.InvokeAsync("NextPage");
        Assert.True((await Next(pages, p => p.HasPreviousPage)).Logs.Count > 0);
        await feed.InvokeAsync("PreviousPage");
        // After going back, the page waited for is the first page again, with no previous page.
        Assert.False((await Next(pages, p => !p.HasPreviousPage)).HasPreviousPage);
    }

    /// <summary>
    /// Reads pages from the channel until one satisfies wanted, all under a single 20-second
    /// timeout; if no such page comes, the read is cancelled and throws OperationCanceledException.
    /// </summary>
    private static async Task<CrossDomainLogsPageDto> Next(System.Threading.Channels.Channel<CrossDomainLogsPageDto> pages,
        Func<CrossDomainLogsPageDto, bool> wanted)
    {
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(20));
        while (true)
        {
            var page = await pages.Reader.ReadAsync(timeout.Token);
            if (wanted(page))
            {
                return page;
            }
        }
    }

    /// <summary>
    /// A highside storage on the folder, mapped (through the lowside's "Added" notice) to a lowside storage name.
    /// </summary>
    private async Task<(string LowsideName, string StorageId, string ConfigurationId, string ApiKey)> MapLowsideStorage(
        string lowsideName, string folder, string jwt)
    {
        // An added notice (changeType 0) makes the highside record a notification under the
        // lowside name, and the key used for it is returned for streaming.
        var key = await Notify(lowsideName, 0);
        // Single requires exactly one notification with this name, which the callers'
        // GUID-suffixed names ensure.
        var notification = (await scanning.Get("/api/v1/cross-domain/notifications", jwt))["notifications"]!.AsArray()
            .Single(n => n!["storageName"]!.GetValue<string>() == lowsideName)!["id"]!.GetValue<string>();
        var storage = await Connection("high", folder, VendorType.Generic);
        // Mapping a new highside storage to that notification returns the configuration id.
        var added = await gateway.PostJson("/api/v1/cross-domain/storage-config/highside", new { storageId = storage, notificationId = notification }, jwt);
        return (lowsideName, storage, added["configurationId"]!.GetValue<string>(), key);
    }

    /// <summary>What a lowside peer sends when one of its storage configurations changes (0 added, 1 updated).</summary>
    private async Task<string> Notify(string lowsideName, int changeType)
    {
        // Each notice uses a new peer key and no JWT, so it is authenticated only by the ApiKey
        // header.
        var key = await ApiKey();
        using var told = await gateway.Send(HttpMethod.Post, "/api/v1/cross-domain/lowside-configuration-notifications", null,
            new { storageName = lowsideName, protocolType = (int)ProtocolType.Git, changeType }, key);
        Assert.Equal(HttpStatusCode.OK, told.StatusCode);
        return key;
    }

    /// <summary>The body a lowside's CrossDomainClient streams: one framed chunk (index, offset, SHA-256, data).</summary>
    private async Task<HttpStatusCode> Stream(string lowsideName, string transmission, byte[] bundle, string key)
    {
        // Frame layout: a 4-byte int chunk index at 0, an 8-byte long offset at 4, the 32-byte
        // SHA-256 at 12, and the data at 44, so a 200-byte bundle gives a 244-byte body.
        var body = new byte[44 + bundle.Length];
        BitConverter.TryWriteBytes(body.AsSpan(0, 4), 0);
        BitConverter.TryWriteBytes(body.AsSpan(4, 8), 0L);
        SHA256.HashData(bundle).CopyTo(body, 12);
        bundle.CopyTo(body, 44);
        using var request = new HttpRequestMessage(HttpMethod.Post, "/api/v1/cross-domain/file-stream") { Content = new ByteArrayContent(body) };
        request.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");
        // The headers describe the whole transfer: one chunk whose size equals the file size, and
        // X-Service-Name carries the lowside name that the highside mapping matches.
        foreach (var (name, value) in new[]
                 {
                     ("ApiKey", key), ("X-Transmission-Id", transmission), ("X-File-Name", "web@main.zip"),
                     ("X-File-Size-Bytes", bundle.Length.ToString()), ("X-Total-Chunks", "1"), ("X-Chunk-Size-Bytes", bundle.Length.ToString()),
                     ("X-Service-Name", lowsideName), ("X-Repository-Name", "web"), ("X-Reference", "main")
                 })
        {
            request.Headers.Add(name, value);
        }

        using var response = await gateway.Client.SendAsync(request);
        return response.StatusCode;
    }

    /// <summary>
    /// Posts a JSON body to /api/v1/webhook/{path} with the single header that authenticates it,
    /// and returns only the status.
    /// </summary>
    private async Task<HttpStatusCode> Hook(string path, string body, (string Name, string Value) header)
    {
        using var request = new HttpRequestMessage(HttpMethod.Post, $"/api/v1/webhook/{path}")
        {
            Content = new StringContent(body, Encoding.UTF8, "application/json")
        };
        request.Headers.Add(header.Name, header.Value);
        using var response = await gateway.Client.SendAsync(request);
        return response.StatusCode;
    }

    /// <summary>
    /// The route is the UTF-8 text "workflow/service/userId" in Base64; for example "w/s/u" becomes
    /// "dy9zL3U=".
    /// </summary>
    internal async Task<string> Route(string workflow, string service) =>
        Convert.ToBase64String(Encoding.UTF8.GetBytes($"{workflow}/{service}/{await User()}"));

    /// <summary>
    /// A new API key of this class's own user (the identity tests own the administrator's key), made behind the
    /// licence policy through MediatR.
    /// </summary>
    internal async Task<string> ApiKey()
    {
        var userId = await User();
        // GenerateApiKey only makes a value; the value takes effect once it is stored for the user
        // below.
        var key = (await scanning.Send(new GenerateApiKeyCommandRequest())).ApiKey!;
        var existing = (await scanning.Send(new GetApiKeyIdCommandRequest { UserId = userId })).ApiKeyId;
        // The user has at most one stored key id: it is added the first time and updated
        // afterwards, so only the most recently returned key stays current.
        if (existing == null)
        {
            Assert.Equal(AddApiKeyCommandResponse.ResultType.Success, (await scanning.Send(new AddApiKeyCommandRequest { UserId = userId, ApiKey = key })).Result);
        }
        else
        {
            Assert.Equal(UpdateApiKeyCommandResponse.ResultType.Success, (await scanning.Send(new UpdateApiKeyCommandRequest { Id = existing, ApiKey = key })).Result);
        }

        return key;
    }

    /// <summary>
    /// Static, so that every instance in the run shares one peer user and creates it only once.
    /// </summary>
    private static Task<string>? user;

    private Task<string> User()
    {
        // The lock stops two concurrent first calls from both starting a creation, and the cached
        // task is awaited by every caller.
        lock (typeof(CrossDomainJobTests))
        {
            return user ??= Create();
        }

        async Task<string> Create()
        {
            // The peer user is created with role 1 through the administrator's JWT.
            var created = await gateway.PostJson("/api/v1/users", new
            {
                userName = "peer", password = "Peer-Pass-123!", email = "peer@example.com", fullName = "Peer Gateway", role = 1
            }, await gateway.Login());
            return created["userDto"]!["userId"]!.GetValue<string>();
        }
    }

    /// <summary>
    /// Adds a DirectFile service whose Source Url is the local folder and whose name is made unique
    /// with a GUID, with fixed token credentials, and returns the new service id.
    /// </summary>
    private async Task<string> Connection(string name, string folder, VendorType vendor)
    {
        var added = await scanning.Send(new AddServiceCommandRequest
        {
            Name = $"{name}-{Guid.NewGuid():N}", Source = new JsonObject { ["Url"] = folder }, VendorType = vendor,
            ProtocolType = ProtocolType.DirectFile, Credentials = "{\"token\":\"t\"}", UserInfo = Admin
        });
        Assert.Equal(HandlerResponse.ResultType.Success, added.Result);
        return added.ServiceInformation!.Id;
    }
}
