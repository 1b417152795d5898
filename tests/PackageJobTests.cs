using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using Jalridex.Mddso.Api.Mediator;
using Jalridex.Mddso.Api.Mediator.Export.Csv.GenerateAllCves;
using Jalridex.Mddso.Api.Mediator.Export.Csv.GenerateAllPackages;
using Jalridex.Mddso.Api.Mediator.GlobalLabelKeys.GetGlobalLabelKeys;
using Jalridex.Mddso.Api.Mediator.Scans.StartScan;
using Mddso.Common.Data.Composites;
using Mddso.Common.Data.Contexts;
using Mddso.Common.Data.Entities;
using Mddso.Common.Events;
using Mddso.Common.Events.Packages;
using Mddso.Common.Models.Packages;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Jalridex.Mddso.Api.Tests;

/// <summary>
/// The package and export jobs, each through the started program, on the packages a scan of a local connection
/// reports (with the CVEs the engine stand-in knows); licence-gated routes through the requests the program
/// registers (the licence stand-in always refuses), the package RPCs over the bus as a sibling service calls them.
/// </summary>
[Collection(GatewayCollection.Name)]
public sealed class PackageJobTests(GatewayFixture gateway)
{
    /// <summary>
    /// Reused only for its connection, scan, GET and MediatR helpers on the same fixture.
    /// </summary>
    private readonly ScanningJobTests scanning = new(gateway);

    [Fact]
    public async Task Packages_are_listed_filtered_and_read_with_their_cves()
    {
        var (jwt, scanId) = await Scanned();
        // Two packages pass the Medium filter. Sorted by name with a page size of 1, page 2 holds
        // the second of them, so totalCount is 2 and the one row is "requests".
        var page = await scanning.Get($"/api/v1/packages?ScanId={scanId}&Vulnerabilities=Medium&sortBy=Name&pageSize=1&page=2", jwt);
        Assert.Equal(2, page["totalCount"]!.GetValue<int>());
        Assert.Equal("requests", page["packages"]![0]!["name"]!.ToString());

        var express = await PackageOf(scanId, "express", jwt);
        var versions = await scanning.Get("/api/v1/packages/versions?ecosystem=npm&packageName=express", jwt);
        Assert.Contains(versions["versions"]!.AsArray(), v => v!["version"]!.ToString() == "4.18.2");
        // The by-uid route takes the package URL Base64-encoded from its UTF-8 bytes.
        var uid = Convert.ToBase64String(Encoding.UTF8.GetBytes("pkg:npm/express@4.18.2"));
        Assert.Equal(express, (await scanning.Get($"/api/v1/packages/by-uid/{uid}", jwt))["package"]!["id"]!.ToString());
        var cves = await scanning.Get($"/api/v1/packages/{express}/cves", jwt);
        // Order sorts the ids so the comparison does not depend on the order the API returns them
        // in; the package must have exactly these two CVEs.
        Assert.Equal(["CVE-2024-29041", "CVE-2024-43796"], cves["cves"]!.AsArray().Select(c => c!["id"]!.ToString()).Order());
        var update = await scanning.Get($"/api/v1/packages/{express}/update-instructions", jwt);
        Assert.Contains("express", update["command"]!.ToString());

        using var unknown = await gateway.Send(HttpMethod.Get, "/api/v1/packages/no-such-package/cves", jwt);
        Assert.Equal(HttpStatusCode.NotFound, unknown.StatusCode);
    }

    [Fact]
    public async Task Label_keys_and_package_labels_are_kept_and_searched()
    {
        var (jwt, scanId) = await Scanned();
        var flask = await PackageOf(scanId, "flask", jwt);
        // The eight-character suffix keeps these key names apart from keys that other tests or
        // earlier runs left in the shared database.
        var suffix = Guid.NewGuid().ToString("N")[..8];
        var date = await gateway.PostJson("/api/v1/global-label-keys", new { name = $"reviewed-{suffix}", valueType = "Date" }, jwt);
        var dropdown = await gateway.PostJson("/api/v1/global-label-keys",
            new { name = $"risk-{suffix}", valueType = "Dropdown", options = new[] { "low", "high" } }, jwt);
        // Reading the keys goes through MediatR, not HTTP.
        var keys = await scanning.Send(new GetGlobalLabelKeysQueryRequest());
        Assert.Contains(keys.GlobalKeys, k => k.Name == $"risk-{suffix}" && k.ValueType == "Dropdown");

        await gateway.PostJson($"/api/v1/packages/{flask}/labels", new { key = $"risk-{suffix}", value = "high" }, jwt);
        // A Date key refuses a value that does not parse as a date, and the 400 body names the
        // reason.
        using (var refused = await gateway.Send(HttpMethod.Post, $"/api/v1/packages/{flask}/labels", jwt,
                   new { key = $"reviewed-{suffix}", value = "yesterday" }))
        {
            Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
            Assert.Contains("not a valid date", await refused.Content.ReadAsStringAsync());
        }

        // The label is addressed by its key name in the route; the body carries only the new
        // value.
        using (var updated = await gateway.Send(HttpMethod.Put, $"/api/v1/packages/{flask}/labels/risk-{suffix}", jwt, new { value = "low" }))
        {
            Assert.Equal(HttpStatusCode.OK, updated.StatusCode);
        }

        var found = await scanning.Get($"/api/v1/packages/search/labels?key=risk-{suffix}&value=low", jwt);
        // Single requires that the search by key and new value finds only this package.
        Assert.Equal(flask, found["packages"]!.AsArray().Single()!["id"]!.ToString());
        using (var deleted = await gateway.Send(HttpMethod.Delete, $"/api/v1/packages/{flask}/labels/risk-{suffix}", jwt))
        {
            Assert.Equal(HttpStatusCode.OK, deleted.StatusCode);
        }

        // Once the dropdown label is deleted the list is empty, because the date label was never
        // stored.
        Assert.Empty((await scanning.Get($"/api/v1/packages/{flask}/labels", jwt))["labels"]!.AsArray());
        // Global keys are deleted by id, taken from the creation response, and the deletion
        // answers 204.
        using var keyDeleted = await gateway.Send(HttpMethod.Delete, $"/api/v1/global-label-keys/{date["globalKey"]!["id"]}", jwt);
        Assert.Equal(HttpStatusCode.NoContent, keyDeleted.StatusCode);
        Assert.DoesNotContain((await scanning.Send(new GetGlobalLabelKeysQueryRequest())).GlobalKeys, k => k.Name == $"reviewed-{suffix}");
        Assert.NotNull(dropdown["globalKey"]);
    }

    [Fact]
    public async Task CycloneDx_reports_a_repository_and_a_file_with_their_vulnerabilities()
    {
        var (jwt, scanId) = await Scanned();
        // The repository export is selected by connection route segment and Reference, and lists
        // components by purl.
        var repository = JsonNode.Parse(await Download($"/api/v1/Export/cyclonedx/web?Reference=main", jwt))!;
        Assert.Contains(repository["components"]!.AsArray(), c => c!["purl"]!.ToString() == "pkg:npm/express@4.18.2");
        // The file-level export includes vulnerabilities for the packages found in that file.
        var file = JsonNode.Parse(await Download($"/api/v1/Export/cyclonedx/file/{await FileOf(scanId, "package.json")}", jwt))!;
        Assert.Contains(file["vulnerabilities"]!.AsArray(), v => v!["id"]!.ToString() == "CVE-2024-35195");
        using var unknown = await gateway.Send(HttpMethod.Get, "/api/v1/Export/cyclonedx/file/no-such-file", jwt);
        Assert.Equal(HttpStatusCode.NotFound, unknown.StatusCode);
    }

    [Fact]
    public async Task Spdx_exports_a_scan_and_a_file_in_each_format()
    {
        var (jwt, scanId) = await Scanned();
        Assert.Contains("software_packageVersion: 4.18.2", await Download($"/api/v1/Export/spdx/{scanId}?format=TagValue&version=SpdxV3_0", jwt));
        Assert.Contains("\"name\": \"express\"", await Download($"/api/v1/Export/spdx/{scanId}?format=json&version=SpdxV3_0", jwt));
        var fileId = await FileOf(scanId, "package.json");
        Assert.Contains("CVE-2024-29041", await Download($"/api/v1/Export/spdx/file/{fileId}?format=Xml&version=SpdxV3_0", jwt));
        Assert.Contains("3.0.1", await Download($"/api/v1/Export/spdx/file/{fileId}?format=yaml&version=SpdxV3_0", jwt));
        using var unknown = await gateway.Send(HttpMethod.Get, $"/api/v1/Export/spdx/no-such-scan?format=json&version=SpdxV3_0", jwt);
        Assert.Equal(HttpStatusCode.NotFound, unknown.StatusCode);
    }

    [Fact]
    public async Task Pdf_reports_are_built_for_all_scans_a_scan_and_a_file()
    {
        var (jwt, scanId) = await Scanned();
        // Every PDF route gets the same ProductAddress query; the all-scans path appends its Type
        // with &.
        const string product = "?ProductAddress=http://product.test";
        foreach (var path in new[]
                 {
                     $"pdf/all-scans{product}&Type=DirectFile", $"pdf/overview/{scanId}{product}", $"pdf/sbom/{scanId}{product}",
                     $"pdf/sbom/file/{await FileOf(scanId, "package.json")}{product}"
                 })
        {
            // Each PDF body starts with the "%PDF-" header; reading it as text is enough to check
            // that prefix.
            Assert.StartsWith("%PDF-", await Download($"/api/v1/Export/{path}", jwt));
        }
    }

    [Fact]
    public async Task Csv_exports_list_the_sbom_the_cves_and_the_packages()
    {
        var (jwt, scanId) = await Scanned();
        var sbom = await Download($"/api/v1/Export/csv/sbom/{scanId}", jwt);
        Assert.Contains("express", sbom);
        Assert.Contains("left-pad", await Download($"/api/v1/Export/csv/sbom/file/{await FileOf(scanId, "package.json")}", jwt));
        using (var unknown = await gateway.Send(HttpMethod.Get, "/api/v1/Export/csv/sbom/file/no-such-file", jwt))
        {
            Assert.Equal(HttpStatusCode.NotFound, unknown.StatusCode);
        }

        // Only Low-severity CVEs are asked for, so the Low one appears and the other CVE of the
        // same package does not.
        var cves = await scanning.Send(new GenerateAllCvesCsvCommandRequest { Severities = [Severity.Low] });
        // CsvContent is a stream and is read to its end.
        var cveRows = await new StreamReader(cves.CsvContent).ReadToEndAsync();
        Assert.Contains("CVE-2024-43796", cveRows);
        Assert.DoesNotContain("CVE-2024-29041", cveRows);
        var packages = await scanning.Send(new GenerateAllPackagesCsvCommandRequest());
        Assert.Contains("pkg:pypi/requests@2.31.0", await new StreamReader(packages.CsvContent).ReadToEndAsync());
    }

    [Fact]
    public async Task Package_rpcs_answer_a_sibling_service_over_the_bus()
    {
        var (_, scanId) = await Scanned();
        // The bus comes from the program's factory with a default EventBusConfig.
        var bus = await gateway.InScope(services => services.GetRequiredService<IEventBusFactory>().CreateEventBus(new EventBusConfig()));
        var id = Guid.NewGuid().ToString("N");
        // The id is appended to the uid as well, so repeated runs never create packages with the
        // same uid.
        var package = new Package
        {
            Id = id, Uid = $"pkg:npm/lodash@4.17.20#{id}", Name = "lodash", Version = "4.17.20", Ecosystem = "npm",
            Repositories = [new RepositoryReference { Connection = "c", Repository = "r", Reference = "main", ScanIds = [scanId] }],
            Vulnerabilities = [new Cve { Id = "CVE-2021-23337", Severity = Severity.High }]
        };
        Assert.Equal(RpcResponse.ResultType.Success, (await Rpc<CreatePackageEvent, RpcResponse>(bus, new CreatePackageEvent { Package = package },
            PackageEvents.CreatePackage)).Result);
        package.Repositories.Add(new RepositoryReference { Connection = "c", Repository = "r", Reference = "dev", ScanIds = [scanId] });
        Assert.Equal(RpcResponse.ResultType.Success, (await Rpc<UpdatePackageEvent, RpcResponse>(bus,
            new UpdatePackageEvent { PackageId = id, UpdatedPackage = package }, PackageEvents.UpdatePackage)).Result);
        // The result of removing the main reference is not checked here; the stored package read
        // next must keep only dev.
        await Rpc<DeletePackageReferenceEvent, RpcResponse>(bus, new DeletePackageReferenceEvent
        {
            PackageId = id, Connection = "c", Repository = "r", Reference = "main"
        }, PackageEvents.DeletePackageReference);

        var stored = await Rpc<GetPackageByIdEvent, GetPackageByIdRpcResponse>(bus, new GetPackageByIdEvent { PackageId = id }, PackageEvents.GetPackageById);
        Assert.Equal("dev", stored.Package!.Repositories.Single().Reference);
        var cves = await Rpc<GetPackageCvesEvent, GetPackageCvesRpcResponse>(bus, new GetPackageCvesEvent { PackageId = id }, PackageEvents.GetPackageCves);
        Assert.Equal("CVE-2021-23337", cves.Cves!.Single().Id);
        var filtered = await Rpc<GetFilteredPackagesEvent, GetFilteredPackagesRpcResponse>(bus,
            new GetFilteredPackagesEvent { Name = "lodash", Severities = ["High"], Reference = "dev" }, PackageEvents.GetFilteredPackages);
        Assert.Contains(filtered.Packages!, p => p.Id == id);

        var scan = await gateway.InScope(async services =>
        {
            await using var db = await services.GetRequiredService<IDbContextFactory<CommonDbContext>>().CreateDbContextAsync();
            // The scan is read without tracking and converted to the composite form that
            // ProcessPackagesEvent carries.
            return ScanCompositeBase.ConvertScanProjectionToScanComposite(await db.Scans.AsNoTracking().SingleAsync(s => s.Id == scanId));
        });
        Assert.Equal(RpcResponse.ResultType.Success, (await Rpc<ProcessPackagesEvent, RpcResponse>(bus, new ProcessPackagesEvent { Scan = scan },
            PackageEvents.ProcessPackages)).Result);

        Assert.Equal(RpcResponse.ResultType.Success, (await Rpc<DeletePackageEvent, RpcResponse>(bus, new DeletePackageEvent { PackageId = id },
            PackageEvents.DeletePackage)).Result);
        var gone = await Rpc<GetPackageByIdEvent, GetPackageByIdRpcResponse>(bus, new GetPackageByIdEvent { PackageId = id }, PackageEvents.GetPackageById);
        // After deletion the same lookup answers NotFound instead of failing.
        Assert.Equal(RpcResponse.ResultType.NotFound, gone.Result);
    }

    /// <summary>
    /// Publishes a request and awaits its typed reply, with bus options chosen by the route name;
    /// the response type needs a parameterless constructor.
    /// </summary>
    private static Task<TResponse> Rpc<TMessage, TResponse>(IEventBus bus, TMessage message, string route)
        where TMessage : EventBusInternalMessage where TResponse : RpcResponse, new() =>
        bus.PublishRpc<TMessage, TResponse>(message, PackageEvents.GetOptions(route));

    /// <summary>The body of a successful download, as text.</summary>
    private async Task<string> Download(string path, string jwt)
    {
        using var response = await gateway.Send(HttpMethod.Get, path, jwt);
        var body = await response.Content.ReadAsStringAsync();
        // On failure, the message shows the path, the numeric status and the body.
        Assert.True(response.IsSuccessStatusCode, $"{path}: {(int)response.StatusCode} {body}");
        return body;
    }

    /// <summary>The id of the package of this name that the scan found.</summary>
    private async Task<string> PackageOf(string scanId, string name, string jwt) =>
        (await scanning.Get($"/api/v1/packages?ScanId={scanId}&Name={name}", jwt))["packages"]!.AsArray()
        .Single(p => p!["name"]!.ToString() == name)!["id"]!.ToString();

    /// <summary>
    /// SingleAsync requires exactly one file of that name in the scan.
    /// </summary>
    private Task<string> FileOf(string scanId, string name) =>
        gateway.InScope(async services =>
        {
            await using var db = await services.GetRequiredService<IDbContextFactory<CommonDbContext>>().CreateDbContextAsync();
            return await db.Files.Where(f => f.ScanId == scanId && f.Name == name).Select(f => f.Id).SingleAsync();
        });

    /// <summary>A finished scan of the "web" repository of a new local connection.</summary>
    private async Task<(string Jwt, string ScanId)> Scanned()
    {
        // Each call creates a new connection and a new scan, so tests never share scan ids.
        var jwt = await gateway.Login();
        var storageId = await scanning.AddConnection();
        var started = await scanning.Send(new StartScanCommandRequest
        {
            StorageId = storageId, StorageName = "local", Connection = "local", ScanType = Dtos.Scan.Type.ScanTypeDto.Instant,
            RepositoryId = "web", RepositoryName = "web", ProtocolType = global::Mddso.Common.Models.ProtocolType.DirectFile,
            RepositoryReference = ["main"], WorkflowId = global::Mddso.Common.Constants.WorkflowConstants.DefaultWorkflowId,
            UserInfo = GatewayFixture.AdminInfo
        });
        // On failure, the assertion shows the handler's message.
        Assert.True(started.Result == HandlerResponse.ResultType.Success, started.ResponseMessage);
        // One reference, "main", is scanned, so exactly one scan id comes back.
        var scanId = started.ScanIds!.Single()!;
        await scanning.Finished(scanId, jwt);
        return (jwt, scanId);
    }
}
