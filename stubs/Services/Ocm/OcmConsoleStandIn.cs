// Stand-in for the OCM central-management console's REST API (the routes the gateway's OCM handlers call:
// API key by registration code, enrol config, detach), a local listener on OCM_STANDIN_URL. It keeps its
// deployments in memory. Not the real console.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace Jalridex.StandIn.Services.Ocm;

/// <summary>
/// A deployment is bound to the first registration code (account) that asks for a key for it; each key
/// request issues a new API key, which the config and detach calls must carry.
/// </summary>
internal sealed class OcmConsoleStandIn(ILogger<OcmConsoleStandIn> logger)
    : LocalListenerStandIn("OCM_STANDIN_URL", "http://127.0.0.1:5184", logger)
{
    private static readonly string ConsoleVersion = typeof(OcmConsoleStandIn).Assembly.GetName().Version?.ToString() ?? "1.0";

    private readonly ConcurrentDictionary<string, Deployment> deployments = new();

    protected override void Map(WebApplication listener)
    {
        listener.MapGet("/console/MDSSC/{deploymentId}/regCode", IssueApiKey);
        listener.MapPut("/console/{deploymentId}/1/config", Configure);
        listener.MapPost("/console/{deploymentId}/detach", Detach);
    }

    private IResult IssueApiKey(string deploymentId, HttpRequest request, HttpResponse response)
    {
        var regCode = request.Headers["reg-code"].ToString();
        if (string.IsNullOrWhiteSpace(regCode))
        {
            return Results.Text("A registration code is required.", statusCode: StatusCodes.Status401Unauthorized);
        }

        var apiKey = Convert.ToHexString(RandomNumberGenerator.GetBytes(24));
        var deployment = deployments.AddOrUpdate(deploymentId,
            _ => new Deployment(regCode, apiKey, null),
            (_, old) => old.RegCode == regCode ? old with { ApiKey = apiKey } : old);
        if (deployment.RegCode != regCode)
        {
            return Results.Text($"Deployment {deploymentId} is enrolled to another account.", statusCode: StatusCodes.Status409Conflict);
        }

        response.Headers["version"] = ConsoleVersion;
        response.Headers["new-api-key"] = apiKey;
        return Results.Ok();
    }

    private IResult Configure(string deploymentId, HttpRequest request)
    {
        if (!Authorized(deploymentId, request, out var deployment))
        {
            return Results.Text("Unknown deployment or API key.", statusCode: StatusCodes.Status401Unauthorized);
        }

        var version = request.Headers["version"].ToString();
        if (request.Headers["product-type"] != "MDSSC" || string.IsNullOrWhiteSpace(version))
        {
            return Results.Text("A product type MDSSC and a version are required.", statusCode: StatusCodes.Status400BadRequest);
        }

        deployments[deploymentId] = deployment with { ProductVersion = version };
        logger.LogInformation("OCM console stand-in: deployment {DeploymentId} enrolled (version {Version}).", deploymentId, version);
        return Results.Ok();
    }

    private IResult Detach(string deploymentId, HttpRequest request)
    {
        if (!deployments.ContainsKey(deploymentId))
        {
            return Results.Text($"Deployment {deploymentId} is not known.", statusCode: StatusCodes.Status404NotFound);
        }

        if (!Authorized(deploymentId, request, out var deployment) || !deployments.TryRemove(new(deploymentId, deployment)))
        {
            return Results.Text("Unknown deployment or API key.", statusCode: StatusCodes.Status401Unauthorized);
        }

        logger.LogInformation("OCM console stand-in: deployment {DeploymentId} detached.", deploymentId);
        return Results.Ok();
    }

    private bool Authorized(string deploymentId, HttpRequest request, out Deployment deployment) =>
        deployments.TryGetValue(deploymentId, out deployment!) && deployment.ApiKey == request.Headers["api-key"].ToString();

    private sealed record Deployment(string RegCode, string ApiKey, string? ProductVersion);
}
