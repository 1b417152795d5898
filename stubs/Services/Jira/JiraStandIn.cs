// Stand-in for Jira Cloud's REST API (v3), the part the gateway calls: the project list behind Basic
// authentication (user name and API token). Each first path segment is a Jira site of its own; projects
// are created with Jira's create-project route and held in memory. Not Jira.
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace Jalridex.StandIn.Services.Jira;

/// <summary>
/// GET/POST <c>{site/}rest/api/3/project</c> on <c>JIRA_STANDIN_URL</c>. The one account is
/// <c>JIRA_STANDIN_USER</c> with the API token <c>JIRA_STANDIN_API_TOKEN</c>; any other credentials
/// are answered 401.
/// </summary>
internal sealed partial class JiraStandIn(ILogger<JiraStandIn> logger)
    : LocalListenerStandIn("JIRA_STANDIN_URL", "http://127.0.0.1:5183", logger)
{
    private readonly string credentials =
        $"{Setting("JIRA_STANDIN_USER", "jira-admin@example.com")}:{Setting("JIRA_STANDIN_API_TOKEN", "jira-standin-token")}";

    private readonly Dictionary<string, List<Project>> sites = new(StringComparer.OrdinalIgnoreCase);

    private int nextId = 10000;

    protected override void Map(WebApplication listener)
    {
        listener.MapGet("/rest/api/3/project", (HttpRequest request) => ListProjects(request, string.Empty));
        listener.MapGet("/{site}/rest/api/3/project", (HttpRequest request, string site) => ListProjects(request, site));
        listener.MapPost("/rest/api/3/project", (HttpRequest request, JsonObject body) => CreateProject(request, string.Empty, body));
        listener.MapPost("/{site}/rest/api/3/project",
            (HttpRequest request, string site, JsonObject body) => CreateProject(request, site, body));
    }

    private IResult ListProjects(HttpRequest request, string site)
    {
        if (!Authenticated(request))
        {
            return Results.Unauthorized();
        }

        lock (sites)
        {
            var projects = sites.GetValueOrDefault(site) ?? [];
            return Results.Json(projects.Select(p => new
            {
                self = Self(site, p.Id), id = p.Id, key = p.Key, name = p.Name, projectTypeKey = p.ProjectTypeKey
            }).ToList());
        }
    }

    /// <summary>
    /// Jira's rules: a key of 2 to 10 upper-case letters, digits or underscores starting with a
    /// letter, a name, both unique on the site.
    /// </summary>
    private IResult CreateProject(HttpRequest request, string site, JsonObject body)
    {
        if (!Authenticated(request))
        {
            return Results.Unauthorized();
        }

        var key = body["key"]?.GetValue<string>() ?? string.Empty;
        var name = body["name"]?.GetValue<string>()?.Trim() ?? string.Empty;
        // A missing projectTypeKey falls back to software here, and no project lead is read at
        // all, whereas Jira refuses a create request that sets neither lead nor leadAccountId, or
        // that names neither a project type nor a template.
        var type = body["projectTypeKey"]?.GetValue<string>() ?? "software";
        lock (sites)
        {
            var projects = sites.TryGetValue(site, out var held) ? held : sites[site] = [];
            string? error = !ProjectKeyRegex().IsMatch(key) ? "Project keys must start with an uppercase letter, followed by one or more uppercase alphanumeric characters."
                : projects.Any(p => p.Key == key) ? $"Project '{key}' uses this project key."
                : name.Length == 0 ? "You must specify a valid project name."
                : projects.Any(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)) ? "A project with that name already exists."
                : null;
            if (error != null)
            {
                return Results.Json(new { errorMessages = Array.Empty<string>(), errors = new { project = error } },
                    statusCode: StatusCodes.Status400BadRequest);
            }

            var project = new Project((nextId++).ToString(), key, name, type);
            projects.Add(project);
            logger.LogInformation("Jira stand-in: project {Key} ({Name}) created on site '{Site}'.", key, name, site);
            return Results.Json(new { self = Self(site, project.Id), id = project.Id, key }, statusCode: StatusCodes.Status201Created);
        }
    }

    private bool Authenticated(HttpRequest request)
    {
        var header = request.Headers.Authorization.ToString();
        if (!header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        try
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(header["Basic ".Length..].Trim())) == credentials;
        }
        catch (FormatException)
        {
            return false;
        }
    }

    private string Self(string site, string id) =>
        $"{Url.TrimEnd('/')}/{(site.Length == 0 ? "" : site + "/")}rest/api/3/project/{id}";

    private static string Setting(string name, string fallback) =>
        Environment.GetEnvironmentVariable(name) is { Length: > 0 } value ? value : fallback;

    [GeneratedRegex("^[A-Z][A-Z0-9_]{1,9}$")]
    private static partial Regex ProjectKeyRegex();

    private sealed record Project(string Id, string Key, string Name, string ProjectTypeKey);
}
