using System.Collections.Concurrent;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;

namespace Jalridex.Mddso.Api.Tests;

/// <summary>The administration jobs (SMTP, Jira, Teams, telemetry), each through the started program.</summary>
[Collection(GatewayCollection.Name)]
public sealed class IntegrationJobTests(GatewayFixture gateway)
{
    [Fact]
    public async Task Smtp_server_is_added_after_a_test_mail_patched_and_read_without_its_password()
    {
        var jwt = await gateway.Login();
        using var server = new TestSmtpServer("mailer", "Smtp-Secret-1");
        var smtp = new
        {
            host = "127.0.0.1", port = server.Port, senderAddress = "noreply@example.com", senderName = "Platform",
            domain = "example.com", username = "mailer", password = "Smtp-Secret-1", baseUrl = "http://127.0.0.1:5080",
            isEnabled = true, secureSocketOption = 0
        };

        await Ok(await gateway.Send(HttpMethod.Post, "/api/v1/smtp", jwt, smtp));
        Assert.Contains("Subject: SMTP configuration test", Assert.Single(server.Messages));
        await Ok(await gateway.Send(HttpMethod.Patch, "/api/v1/smtp", jwt, new { senderName = "Platform Alerts" }));
        Assert.Equal(2, server.Messages.Count);

        var stored = (await Ok(await gateway.Send(HttpMethod.Get, "/api/v1/smtp", jwt)))["smtp"]!;
        Assert.Equal("Platform Alerts", stored["senderName"]!.GetValue<string>());
        Assert.Equal(server.Port, stored["port"]!.GetValue<int>());
        Assert.DoesNotContain("Smtp-Secret", stored["password"]!.GetValue<string>());

        var closedPort = server.Port;
        server.Dispose();
        using var unreachable = await gateway.Send(HttpMethod.Post, "/api/v1/smtp", jwt, smtp with { port = closedPort });
        Assert.Equal(HttpStatusCode.BadRequest, unreachable.StatusCode);
        Assert.Contains("Unable to establish SMTP connection", await unreachable.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Jira_connections_are_checked_listed_updated_asked_for_projects_and_deleted()
    {
        var jwt = await gateway.Login();
        await JiraSite.CreateProject("jobs-a", "WEB", "Web shop");
        await JiraSite.CreateProject("jobs-a", "OPS", "Operations");
        await JiraSite.CreateProject("jobs-b", "SEC", "Security");

        await Ok(await gateway.Send(HttpMethod.Post, "/api/v1/jira", jwt, JiraSite.Connection("Acme", "jobs-a")));
        await Ok(await gateway.Send(HttpMethod.Post, "/api/v1/jira", jwt, JiraSite.Connection("Globex", "jobs-b")));
        using var refused = await gateway.Send(HttpMethod.Post, "/api/v1/jira", jwt,
            JiraSite.Connection("Initech", "jobs-c", apiKey: "wrong-token"));
        Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);

        var entries = (await Ok(await gateway.Send(HttpMethod.Get, "/api/v1/jira", jwt)))["jiraEntries"]!.AsArray();
        Assert.Subset(entries.Select(e => e!["name"]!.GetValue<string>()).ToHashSet(), new HashSet<string> { "Acme", "Globex" });
        var acme = entries.Single(e => e!["name"]!.GetValue<string>() == "Acme")!;
        var id = acme["id"]!.GetValue<string>();
        Assert.DoesNotContain(JiraSite.Token, acme["apiKey"]!.GetValue<string>());

        // The masked key read back keeps the stored one.
        await Ok(await gateway.Send(HttpMethod.Put, $"/api/v1/jira/{id}", jwt,
            JiraSite.Connection("Acme Cloud", "jobs-a", apiKey: acme["apiKey"]!.GetValue<string>())));
        Assert.Equal("Acme Cloud", (await Ok(await gateway.Send(HttpMethod.Get, $"/api/v1/jira/{id}", jwt)))["jira"]!["name"]!.GetValue<string>());
        var projects = (await Ok(await gateway.Send(HttpMethod.Get, $"/api/v1/jira/{id}/projects", jwt)))["projects"]!.AsArray();
        Assert.Equal(["Operations", "Web shop"], projects.Select(p => p!["name"]!.GetValue<string>()).Order());

        await Ok(await gateway.Send(HttpMethod.Delete, $"/api/v1/jira/{id}", jwt));
        Assert.Equal(HttpStatusCode.NotFound, (await gateway.Send(HttpMethod.Get, $"/api/v1/jira/{id}", jwt)).StatusCode);
    }

    [Fact]
    public async Task Teams_connections_are_tested_on_their_webhook_listed_updated_and_deleted()
    {
        var jwt = await gateway.Login();
        await using var webhook = await TestWebhook.Start();
        await Ok(await gateway.Send(HttpMethod.Post, "/api/v1/teams", jwt,
            new { name = "Security", webhookUrl = webhook.Url + "security", productAddress = "http://127.0.0.1:5080/" }));
        await Ok(await gateway.Send(HttpMethod.Post, "/api/v1/teams", jwt,
            new { name = "Ops", apiKey = "ops-key", webhookUrl = webhook.Url + "ops", productAddress = "http://127.0.0.1:5080/" }));
        Assert.Equal(["/ops", "/security"], webhook.Posts.Keys.Order());

        var connections = (await Ok(await gateway.Send(HttpMethod.Get, "/api/v1/teams", jwt)))["teamsConnections"]!.AsArray();
        Assert.Equal(2, connections.Count);
        Assert.All(connections, c => Assert.DoesNotContain(webhook.Url, c!["webhookUrl"]!.GetValue<string>()));
        var id = connections.Single(c => c!["name"]!.GetValue<string>() == "Ops")!["id"]!.GetValue<string>();

        await Ok(await gateway.Send(HttpMethod.Put, $"/api/v1/teams/{id}", jwt, new { name = "Ops alerts", webhookUrl = webhook.Url + "alerts" }));
        Assert.Contains("Ops alerts", webhook.Posts["/alerts"]);
        Assert.Equal("Ops alerts", (await Ok(await gateway.Send(HttpMethod.Get, $"/api/v1/teams/{id}", jwt)))["teams"]!["name"]!.GetValue<string>());

        using var unreachable = await gateway.Send(HttpMethod.Post, "/api/v1/teams", jwt,
            new { name = "Nowhere", webhookUrl = "http://127.0.0.1:1/webhook", productAddress = "http://127.0.0.1:5080/" });
        Assert.Equal(HttpStatusCode.BadRequest, unreachable.StatusCode);

        await Ok(await gateway.Send(HttpMethod.Delete, $"/api/v1/teams/{id}", jwt));
        Assert.Single((await Ok(await gateway.Send(HttpMethod.Get, "/api/v1/teams", jwt)))["teamsConnections"]!.AsArray());
    }

    [Fact]
    public async Task Telemetry_settings_and_collectors_read_back_as_written()
    {
        var jwt = await gateway.Login();
        var endpoint = $"http://127.0.0.1:4318/{Guid.NewGuid():N}";
        await Ok(await gateway.Send(HttpMethod.Put, "/api/v1/telemetry/enabled", jwt, new { enabled = true }));
        await Ok(await gateway.Send(HttpMethod.Put, "/api/v1/telemetry/jalridex", jwt, new { sendToJalridexEnabled = true }));
        await Ok(await gateway.Send(HttpMethod.Post, "/api/v1/telemetry/collectors", jwt,
            new { endpointUrl = endpoint, metricProtocol = "grpc", apiKey = "otel-key" }));
        await Ok(await gateway.Send(HttpMethod.Put, "/api/v1/telemetry/collectors", jwt, new { endpointUrl = endpoint, metricProtocol = "http/json" }));

        var read = await Ok(await gateway.Send(HttpMethod.Get, "/api/v1/telemetry", jwt));
        Assert.True(read["enabled"]!.GetValue<bool>());
        Assert.True(read["settings"]!["sendToJalridexEnabled"]!.GetValue<bool>());
        var collector = read["settings"]!["collectors"]!.AsArray().Single(c => c!["endpointUrl"]!.GetValue<string>() == endpoint)!;
        Assert.Equal("http/json", collector["metricProtocol"]!.GetValue<string>());
        Assert.True(collector["hasApiKey"]!.GetValue<bool>());

        await Ok(await gateway.Send(HttpMethod.Delete, $"/api/v1/telemetry/collectors?endpointUrl={Uri.EscapeDataString(endpoint)}", jwt));
        await Ok(await gateway.Send(HttpMethod.Put, "/api/v1/telemetry/enabled", jwt, new { enabled = false }));
        read = await Ok(await gateway.Send(HttpMethod.Get, "/api/v1/telemetry", jwt));
        Assert.False(read["enabled"]!.GetValue<bool>());
        Assert.DoesNotContain(read["settings"]!["collectors"]!.AsArray(), c => c!["endpointUrl"]!.GetValue<string>() == endpoint);
    }

    private static async Task<JsonNode> Ok(HttpResponseMessage response)
    {
        using (response)
        {
            var body = await response.Content.ReadAsStringAsync();
            Assert.True(response.StatusCode == HttpStatusCode.OK, $"{(int)response.StatusCode} {body}");
            return JsonNode.Parse(body)!;
        }
    }
}

/// <summary>The Jira stand-in's sites as the tests use them.</summary>
internal static class JiraSite
{
    public const string User = "jira-admin@example.com";
    public const string Token = "jira-standin-token";

    public static string BaseUrl => (Environment.GetEnvironmentVariable("JIRA_STANDIN_URL") is { Length: > 0 } url
        ? url : "http://127.0.0.1:5183").TrimEnd('/') + "/";

    public static object Connection(string name, string site, string apiKey = Token) => new
    {
        name, username = User, apiKey, baseAddress = $"{BaseUrl}{site}/", productAddress = $"http://127.0.0.1:5080/{site}"
    };

    public static async Task CreateProject(string site, string key, string name)
    {
        using var client = new HttpClient();
        client.DefaultRequestHeaders.Authorization =
            new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes($"{User}:{Token}")));
        using var response = await client.PostAsJsonAsync($"{BaseUrl}{site}/rest/api/3/project", new { key, name });
        Assert.Equal(HttpStatusCode.Created, response.StatusCode);
    }
}

/// <summary>A Teams-side webhook on a free local port: answers 200 and keeps each POSTed body by path.</summary>
internal sealed class TestWebhook : IAsyncDisposable
{
    private WebApplication app = null!;

    public ConcurrentDictionary<string, string> Posts { get; } = new();

    public string Url { get; private set; } = string.Empty;

    public static async Task<TestWebhook> Start()
    {
        var webhook = new TestWebhook();
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        webhook.app = builder.Build();
        webhook.app.MapPost("/{name}", async (HttpRequest request) =>
            webhook.Posts[request.Path] = await new StreamReader(request.Body).ReadToEndAsync());
        await webhook.app.StartAsync();
        webhook.Url = webhook.app.Urls.Single() + "/";
        return webhook;
    }

    public async ValueTask DisposeAsync() => await app.DisposeAsync();
}

/// <summary>
/// A small SMTP server on a free local port: offers AUTH PLAIN for one account, accepts mail and keeps
/// each message's text.
/// </summary>
internal sealed class TestSmtpServer : IDisposable
{
    private readonly TcpListener listener = new(IPAddress.Loopback, 0);
    private readonly string credentials;

    public TestSmtpServer(string user, string password)
    {
        credentials = $"\0{user}\0{password}";
        listener.Start();
        _ = Accept();
    }

    public ConcurrentQueue<string> Messages { get; } = new();

    public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

    public void Dispose() => listener.Stop();

    private async Task Accept()
    {
        while (true)
        {
            TcpClient client;
            try
            {
                client = await listener.AcceptTcpClientAsync();
            }
            catch (Exception)
            {
                return;
            }

            _ = Serve(client);
        }
    }

    private async Task Serve(TcpClient client)
    {
        using (client)
        {
            var stream = client.GetStream();
            var reader = new StreamReader(stream, Encoding.ASCII);
            var writer = new StreamWriter(stream, Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
            await writer.WriteLineAsync("220 localhost ESMTP");
            var authenticated = false;
            while (await reader.ReadLineAsync() is { } line)
            {
                var words = line.Split(' ');
                switch (words[0].ToUpperInvariant())
                {
                    case "EHLO":
                        await writer.WriteLineAsync("250-localhost\r\n250 AUTH PLAIN");
                        break;
                    case "AUTH":
                        var response = words.Length > 2 ? words[2] : await Ask(writer, reader);
                        authenticated = Encoding.UTF8.GetString(Convert.FromBase64String(response)) == credentials;
                        await writer.WriteLineAsync(authenticated ? "235 Authenticated" : "535 Authentication failed");
                        break;
                    case "MAIL" when !authenticated:
                        await writer.WriteLineAsync("530 Authentication required");
                        break;
                    case "DATA":
                        await writer.WriteLineAsync("354 End data with <CR><LF>.<CR><LF>");
                        var message = new StringBuilder();
                        while (await reader.ReadLineAsync() is { } data && data != ".")
                        {
                            message.AppendLine(data);
                        }

                        Messages.Enqueue(message.ToString());
                        await writer.WriteLineAsync("250 Queued");
                        break;
                    case "QUIT":
                        await writer.WriteLineAsync("221 Bye");
                        return;
                    default:
                        await writer.WriteLineAsync("250 OK");
                        break;
                }
            }
        }
    }

    private static async Task<string> Ask(StreamWriter writer, StreamReader reader)
    {
        await writer.WriteLineAsync("334 ");
        return await reader.ReadLineAsync() ?? string.Empty;
    }
}
