/*
 * Tests connection jobs against the started program: connections are added through a MediatR
 * AddServiceCommandRequest, renamed by calling the controller action directly, and listed, read,
 * discovered and deleted over HTTP with a login JWT. LocalSources creates temporary folders and
 * git repositories on disk whose paths serve as connection addresses. Each test instance owns one
 * LocalSources and deletes its directory tree in Dispose. Request, Add, Update and Get are
 * internal static so other test classes can call them.
 */
using System.Diagnostics;
using System.Net;
using System.Text.Json.Nodes;
using Jalridex.Mddso.Api.Controllers;
using Jalridex.Mddso.Api.Dtos.Service;
using Jalridex.Mddso.Api.Mediator.Service.AddService;
using jalridex.mdss.eventbus.common;
using Mddso.Common.Models;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;

namespace Jalridex.Mddso.Api.Tests;

/// <summary>The sources jobs (connections, discovery), each through the started program.</summary>
[Collection(GatewayCollection.Name)]
public sealed class SourcesJobTests(GatewayFixture gateway) : IDisposable
{
    /// <summary>
    /// xUnit creates and disposes the class for each test, so every test gets its own temporary
    /// tree.
    /// </summary>
    private readonly LocalSources sources = new();

    public void Dispose() => sources.Dispose();

    [Fact]
    public async Task Connections_are_added_listed_read_renamed_and_deleted()
    {
        var jwt = await gateway.Login();
        // A folder with sub-folders alpha and beta becomes a DirectFile connection whose
        // repositories are those sub-folders.
        var folderId = await Add(gateway, "job1-folder", sources.Folder("alpha", "beta"), ProtocolType.DirectFile);
        var gitId = await Add(gateway, "job1-git", sources.GitRepository(), ProtocolType.Git);
        // A whitespace-only name is refused with Error instead of creating a connection.
        var refused = await gateway.InScope(sp => sp.GetRequiredService<IMediator>().Send(Request(gateway, " ", sources.Folder(), ProtocolType.DirectFile)));
        Assert.Equal(Mediator.HandlerResponse.ResultType.Error, refused.Result);

        var names = await Names(gateway, jwt);
        Assert.Contains("job1-folder", names);
        Assert.Contains("job1-git", names);
        // content=true includes the source, whose Repositories list the sub-folder names.
        var folder = await Get(gateway, $"/api/v1/Services/{folderId}?content=true", jwt);
        Assert.Equal(["alpha", "beta"], folder["source"]!["Repositories"]!.AsArray().Select(r => r!["Name"]!.GetValue<string>()));

        // The rename goes through the controller action, and the read that follows checks the
        // stored name.
        var renamed = await Update(gateway, gitId, "job1-git-renamed");
        Assert.Equal(StatusCodes.Status200OK, renamed.StatusCode);
        Assert.Equal("job1-git-renamed", (await Get(gateway, $"/api/v1/Services/{gitId}?content=true", jwt))["name"]!.GetValue<string>());

        // After the HTTP delete returns OK, the folder connection is gone from the listing.
        using var deleted = await gateway.Send(HttpMethod.Delete, $"/api/v1/Services/{folderId}", jwt);
        Assert.Equal(HttpStatusCode.OK, deleted.StatusCode);
        Assert.DoesNotContain("job1-folder", await Names(gateway, jwt));
    }

    [Fact]
    public async Task Repositories_resources_and_references_are_discovered()
    {
        var jwt = await gateway.Login();
        var folderId = await Add(gateway, "job2-folder", sources.Folder("one", "two"), ProtocolType.DirectFile);
        var gitId = await Add(gateway, "job2-git", sources.GitRepository("repo"), ProtocolType.Git);

        // The resources of a folder connection are its sub-folder names.
        Assert.Equal(["one", "two"], (await Get(gateway, $"/api/v1/Services/{folderId}/resources", jwt))["resources"]!.AsArray().Select(r => r!.GetValue<string>()));
        var references = await Get(gateway, $"/api/v1/Services/{gitId}/repo/references", jwt);
        // Branches and the tag are listed together: feature, main, v1.0.
        Assert.Equal(["feature", "main", "v1.0"], references["references"]!.AsArray().Select(r => r!.GetValue<string>()));
        var all = await Get(gateway, $"/api/v1/Services/{gitId}/references", jwt);
        // main is the branch the repository was initialised with in GitRepository.
        Assert.Equal("main", all["repositoryReferenceInfoArray"]![0]!["defaultReference"]!.GetValue<string>());

        // One batch request for two services: the git service asks for one repository and the
        // folder for two, hence the counts 1 and 2.
        var several = await gateway.PostJson("/api/v1/Services/references", new[]
        {
            new { serviceId = gitId, repositoryIds = new[] { "repo" } },
            new { serviceId = folderId, repositoryIds = new[] { "one", "two" } }
        }, jwt);
        Assert.Equal([1, 2], several.AsArray().Select(s => s!["repositoryReferenceInfoArray"]!.AsArray().Count));
        // An unknown service id gives 404 rather than an empty list.
        using var unknown = await gateway.Send(HttpMethod.Get, "/api/v1/Services/no-such-id/resources", jwt);
        Assert.Equal(HttpStatusCode.NotFound, unknown.StatusCode);
    }

    /// <summary>
    /// The address goes into the source JSON as Url, with a generic vendor, empty credentials JSON
    /// and the administrator as user.
    /// </summary>
    internal static AddServiceCommandRequest Request(GatewayFixture gateway, string name, string address, ProtocolType protocol) => new()
    {
        Name = name,
        Source = new JsonObject { ["Url"] = address },
        ProtocolType = protocol,
        VendorType = VendorType.Generic,
        Credentials = "{}",
        UserInfo = new UserInfo { UserId = gateway.AdminId, UserName = GatewayFixture.AdminName }
    };

    /// <summary>Adds a connection through the licence-gated add request and returns its id.</summary>
    internal static async Task<string> Add(GatewayFixture gateway, string name, string address, ProtocolType protocol)
    {
        // Sent in its own scope; on failure the handler's message appears in the assertion output.
        var response = await gateway.InScope(sp => sp.GetRequiredService<IMediator>().Send(Request(gateway, name, address, protocol)));
        Assert.True(response.Result == Mediator.HandlerResponse.ResultType.Success, response.ResponseMessage);
        return response.ServiceInformation!.Id;
    }

    /// <summary>The licence-gated PUT /Services/{id} action, called as the administrator.</summary>
    internal static Task<ObjectResult> Update(GatewayFixture gateway, string id, string name, string? credentials = null) =>
        gateway.InScope(async sp =>
        {
            // HasNewCredentials is true only when credentials are passed.
            var result = await gateway.Controller<ServicesController>(sp).UpdateService(id,
                new UpdateServiceDto { Name = name, Credentials = credentials, HasNewCredentials = credentials != null });
            // The action can return a plain value instead of a result, which is then wrapped in
            // OkObjectResult so callers can read StatusCode.
            return (ObjectResult)(result.Result ?? new OkObjectResult(result.Value));
        });

    private static async Task<List<string>> Names(GatewayFixture gateway, string jwt) =>
        (await Get(gateway, "/api/v1/Services", jwt))["serviceDtos"]!.AsArray().Select(s => s!["name"]!.GetValue<string>()).ToList();

    internal static async Task<JsonNode> Get(GatewayFixture gateway, string path, string jwt)
    {
        using var response = await gateway.Send(HttpMethod.Get, path, jwt);
        // On failure the message shows the path, the numeric status and the response body.
        Assert.True(response.IsSuccessStatusCode, $"{path}: {(int)response.StatusCode} {await response.Content.ReadAsStringAsync()}");
        return JsonNode.Parse(await response.Content.ReadAsStringAsync())!;
    }
}

/// <summary>Local sources made for a test: folders of repositories and git repositories, removed afterwards.</summary>
internal sealed class LocalSources : IDisposable
{
    /// <summary>
    /// One temporary root holds every source, so Dispose removes them all with a single recursive
    /// delete.
    /// </summary>
    private readonly string root = Directory.CreateTempSubdirectory("sources-").FullName;

    /// <summary>A folder whose sub-folders (each with a file) are the repositories.</summary>
    public string Folder(params string[] repositories)
    {
        // Each folder sits under a GUID-named directory, so repeated repository names in different
        // calls do not collide.
        var folder = Directory.CreateDirectory(Path.Combine(root, Guid.NewGuid().ToString("N"))).FullName;
        foreach (var repository in repositories)
        {
            Directory.CreateDirectory(Path.Combine(folder, repository));
            File.WriteAllText(Path.Combine(folder, repository, "README"), repository);
        }

        return folder;
    }

    /// <summary>A git repository with branches main and feature and tag v1.0.</summary>
    public string GitRepository(string name = "repo")
    {
        // The last path segment is the given name, under a GUID directory that keeps it unique.
        var path = Directory.CreateDirectory(Path.Combine(root, Guid.NewGuid().ToString("N"), name)).FullName;
        File.WriteAllText(Path.Combine(path, "a.txt"), "one");
        // Run in order: init on branch main, stage, commit with an inline identity, tag v1.0, then
        // create branch feature.
        foreach (var command in new[]
                 {
                     "init -q -b main", "add .", "-c user.name=t -c user.email=t@t commit -qm one", "tag v1.0", "branch feature"
                 })
        {
            // -C runs each git command inside the repository, and every command must exit with 0.
            using var git = Process.Start(new ProcessStartInfo("git", $"-C {path} {command}"))!;
            git.WaitForExit();
            Assert.Equal(0, git.ExitCode);
        }

        return path;
    }

    public void Dispose() => Directory.Delete(root, recursive: true);
}
