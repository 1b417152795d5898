using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Security.Claims;
using System.Text.Json.Nodes;
using jalridex.mdss.eventbus.common;
using Jalridex.StandIn.Services;
using Mddso.Common.Data.Contexts;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Jalridex.Mddso.Api.Tests;

/// <summary>
/// Starts the stand-in services and the gateway as Program.cs joins it, against the PostgreSQL, Redis and
/// RabbitMQ that .ci/run starts (settings from .ci/env, with the same defaults here). The identity tables are
/// emptied first, and the first user (an administrator) is registered through the gateway.
/// </summary>
public sealed class GatewayFixture : IAsyncLifetime
{
    public const string AdminName = "admin";
    public const string AdminPassword = "Admin-Pass-123!";

    /// <summary>The administrator as bus messages and MediatR requests name their caller.</summary>
    public static readonly UserInfo AdminInfo = new() { UserId = "admin", UserName = AdminName };

    private IHost? standIns;

    public WebApplicationFactory<Program> Factory { get; private set; } = null!;

    public HttpClient Client { get; private set; } = null!;

    public string AdminId { get; private set; } = string.Empty;

    public async Task InitializeAsync()
    {
        SetDefault("POSTGRESQL_URL", "Host=localhost;Port=5432;Database=mddso_tests;Username=postgres;Password=postgres");
        SetDefault("CACHE_SERVICE_URL", "localhost");
        SetDefault("CACHE_SERVICE_PORT", "6379");
        SetDefault("RABBITMQ_URL", "amqp://guest:guest@localhost:5672/");
        SetDefault("BUILD_VERSION", "1.0.0");

        standIns = StandInHost.Build([]);
        await standIns.StartAsync();
        await using (var context = await standIns.Services.GetRequiredService<IDbContextFactory<CommonDbContext>>()
                         .CreateDbContextAsync())
        {
            await context.Database.ExecuteSqlRawAsync(
                "TRUNCATE audit_logs, users, auth_tokens, user_api_keys, password_reset_tokens, smtp, jira, teams, external_loggers, scan_pools, scan_instances, scan_configurations, workflows, projects, project_workflows, project_storages, onboarding, scans, scan_statistics, scan_schedules, accounts, storages, cross_domain_logs, cross_domain_notifications, cross_domain_transfer_statuses, global_highside_configuration, global_lowside_configuration, highside_configurations, lowside_configurations");
        }

        // Production, as deployed: no development-only service validation or CORS.
        Factory = new WebApplicationFactory<Program>().WithWebHostBuilder(host => host.UseEnvironment("Production"));
        Client = Factory.CreateClient();

        var registered = await PostJson("/api/v1/users", new
        {
            userName = AdminName, password = AdminPassword, email = "admin@example.com", fullName = "Ada Admin"
        });
        AdminId = registered["userDto"]!["userId"]!.GetValue<string>();
    }

    public async Task DisposeAsync()
    {
        Client.Dispose();
        await Factory.DisposeAsync();
        if (standIns != null)
        {
            await standIns.StopAsync();
            standIns.Dispose();
        }
    }

    /// <summary>Logs in and returns the JWT.</summary>
    public async Task<string> Login(string userName = AdminName, string password = AdminPassword)
    {
        var response = await PostJson("/api/v1/user/login", new { userName, password });
        return response["jwtToken"]!["token"]!.GetValue<string>();
    }

    public async Task<JsonNode> PostJson(string path, object body, string? jwt = null)
    {
        using var response = await Send(HttpMethod.Post, path, jwt, body);
        Assert.True(response.IsSuccessStatusCode, $"{path}: {(int)response.StatusCode} {await response.Content.ReadAsStringAsync()}");
        return JsonNode.Parse(await response.Content.ReadAsStringAsync())!;
    }

    public async Task<HttpResponseMessage> Send(HttpMethod method, string path, string? jwt = null, object? body = null,
        string? apiKey = null)
    {
        var request = new HttpRequestMessage(method, path);
        if (jwt != null)
        {
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", jwt);
        }

        if (apiKey != null)
        {
            request.Headers.Add("ApiKey", apiKey);
        }

        if (body != null)
        {
            request.Content = JsonContent.Create(body);
        }

        return await Client.SendAsync(request);
    }

    /// <summary>Runs an action with a scope of the gateway's own service provider.</summary>
    public async Task<T> InScope<T>(Func<IServiceProvider, Task<T>> action)
    {
        using var scope = Factory.Services.CreateScope();
        return await action(scope.ServiceProvider);
    }

    /// <summary>
    /// A controller of the program, built from a scope's services and acting as the signed-in administrator, so a
    /// licence-gated action runs from behind its policy.
    /// </summary>
    public T Controller<T>(IServiceProvider services) where T : ControllerBase
    {
        var controller = ActivatorUtilities.CreateInstance<T>(services);
        var user = new ClaimsPrincipal(new ClaimsIdentity(
            [new Claim(ClaimTypes.NameIdentifier, AdminId), new Claim(ClaimTypes.Name, AdminName)], "test"));
        controller.ControllerContext = new ControllerContext { HttpContext = new DefaultHttpContext { RequestServices = services, User = user } };
        return controller;
    }

    private static void SetDefault(string name, string value)
    {
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(name)))
        {
            Environment.SetEnvironmentVariable(name, value);
        }
    }
}

[CollectionDefinition(Name)]
public sealed class GatewayCollection : ICollectionFixture<GatewayFixture>
{
    public const string Name = "gateway";
}
