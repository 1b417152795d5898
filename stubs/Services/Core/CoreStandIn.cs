// Stand-in for the scanning engine's (Core) REST API: the routes the gateway calls on a scan instance
// (stat/engines, admin/config/rule, file/rules), answered from CoreEngineState on CORE_STANDIN_URL. Not the real
// engine.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace Jalridex.StandIn.Services.Core;

/// <summary>
/// The scanning engine's REST listener. A scan instance is given its URL (with a trailing slash).
/// </summary>
internal sealed class CoreStandIn(CoreEngineState state, ILogger<CoreStandIn> logger)
    : LocalListenerStandIn(UrlVariable, DefaultUrl, logger)
{
    private const string UrlVariable = "CORE_STANDIN_URL";
    private const string DefaultUrl = "http://127.0.0.1:5182";

    /// <summary>The engine stand-in's address, as it listens on it.</summary>
    public static string ConfiguredUrl => UrlOf(UrlVariable, DefaultUrl);

    private const string ApiKeyHeader = "apikey";
    private const string UserAgentHeader = "user_agent";

    protected override void Map(WebApplication listener)
    {
        listener.MapGet("/stat/engines", (HttpRequest request) => KeyRefused(request, false)
            ?? Results.Json(state.Engines.Select(e => new { engine_type = e.EngineType, active = e.Active, state = e.State })));

        // The admin listing: every rule with its user agents; "keys" names the fields to return.
        listener.MapGet("/admin/config/rule", (HttpRequest request, string? keys) =>
        {
            if (KeyRefused(request, true) is { } refused)
            {
                return refused;
            }

            var fields = (keys ?? "name,user_agents").Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
            return Results.Json(state.Rules.Select(rule => fields.ToDictionary(f => f, f => f switch
            {
                "name" => (object)rule.Name,
                "user_agents" => rule.UserAgents,
                _ => null
            })));
        });

        listener.MapGet("/file/rules", (HttpRequest request) => KeyRefused(request, false)
            ?? Results.Json(state.RulesFor(request.Headers[UserAgentHeader].FirstOrDefault()).Select(rule => new { name = rule.Name })));

        // The file routes the scan workers and the gateway's detailed-scan answer use (POST file, GET file/{dataId}).
        Scanning.CoreFileResults.Map(listener);
    }

    /// <summary>
    /// 401 when the request carries a wrong key, or none where one is required; null otherwise.
    /// </summary>
    private IResult? KeyRefused(HttpRequest request, bool required)
    {
        var key = request.Headers[ApiKeyHeader].FirstOrDefault();
        if (key is null ? !required : key == state.ApiKey)
        {
            return null;
        }

        return Results.Json(new { err = "Access denied: invalid or missing apikey" }, statusCode: StatusCodes.Status401Unauthorized);
    }
}
