using System.Net;
using jalridex.mdss.core.infrastructure;
using Jalridex.Mddso.Api.Mediator;
using Jalridex.Mddso.Api.Mediator.Export.Csv;
using Jalridex.Mddso.Api.Mediator.Export.Csv.GenerateAllCves;
using Jalridex.Mddso.Api.Mediator.Export.Spdx;
using Jalridex.Mddso.Api.Mediator.Packages.GetPackages;
using Jalridex.Mddso.Api.Models;
using Jalridex.Mddso.Api.Models.Export.Csv;
using Jalridex.Mddso.Api.Models.Packages;
using Jalridex.Mddso.Api.Services.Export.Spdx;
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Repositories;
using Mddso.Common.Models.Packages;
using Mddso.Common.Models.Pagination;
using Mddso.Common.Validators;
using MediatR;
using Microsoft.Extensions.DependencyInjection;

namespace Jalridex.Mddso.Api.Tests;

/// <summary>
/// The rules the package and export jobs rest on: the package listing's filters, sort and paging, label values
/// per key type, the SPDX format and version choice, and the CSV columns and rows.
/// </summary>
[Collection(GatewayCollection.Name)]
public sealed class PackageRuleTests(GatewayFixture gateway)
{
    [Fact]
    public async Task Package_filters_match_name_literally_and_repository_fields_on_one_entry()
    {
        // Split's two entries cross over on purpose: connection conn has reference dev and
        // connection other has reference main, which lets the test check that a filter matches
        // within one entry.
        var ecosystem = await Store(
            Package("a_b", "1.0", Cves(Severity.High), ("conn", "api", "main")),
            Package("axb", "1.0", [], ("conn", "web", "dev")),
            Package("split", "2.0", Cves(Severity.Low), ("conn", "api", "dev"), ("other", "web", "main")));

        // Name "A_B" must match "a_b" but not "axb", so the name match ignores case and treats the
        // underscore as a literal character rather than a one-character wildcard.
        Assert.Equal(["a_b"], Names(await List(new GetPackagesQueryRequest { Ecosystem = ecosystem, Name = "A_B" })));
        Assert.Equal(["a_b"], Names(await List(new GetPackagesQueryRequest { Ecosystem = ecosystem, Repository = "api", Reference = "main" })));
        // No package is returned, because "other" and "dev" occur only on different entries of
        // split, so connection and reference must hold on the same repository entry.
        Assert.Empty(Names(await List(new GetPackagesQueryRequest { Ecosystem = ecosystem, Connection = "other", Reference = "dev" })));
        Assert.Equal(["split"], Names(await List(new GetPackagesQueryRequest { Ecosystem = ecosystem, Vulnerabilities = ["Low"] })));
        // The search text "cve-low" must find split through its CVE id "CVE-LOW-0" regardless of
        // case.
        Assert.Equal(["split"], Names(await List(new GetPackagesQueryRequest { Ecosystem = ecosystem, Search = "cve-low" })));
    }

    [Fact]
    public async Task Packages_sort_by_impact_count_or_name_and_page_within_the_limit()
    {
        // Beta has two Low CVEs and alpha has one Critical, so a count sort and a severity sort
        // would give different orders.
        var ecosystem = await Store(
            Package("beta", "1.0", Cves(Severity.Low, Severity.Low)),
            Package("alpha", "1.0", Cves(Severity.Critical)),
            Package("gamma", "1.0", []));

        // Beta (2), alpha (1), gamma (0): the sort uses the number of CVEs, not their severity.
        Assert.Equal(["beta", "alpha", "gamma"], Names(await List(new GetPackagesQueryRequest
        {
            Ecosystem = ecosystem, SortBy = PackagesSortBy.VulnerabilityCount
        })));
        Assert.Equal(["alpha", "beta", "gamma"], Names(await List(new GetPackagesQueryRequest { Ecosystem = ecosystem, SortBy = PackagesSortBy.Name })));
        Assert.Equal(["gamma", "beta", "alpha"], Names(await List(new GetPackagesQueryRequest
        {
            Ecosystem = ecosystem, SortBy = PackagesSortBy.Name, SortDir = SortDirection.Desc
        })));
        // With no SortBy the expected order is ascending by name.
        Assert.Equal(["alpha", "beta", "gamma"], Names(await List(new GetPackagesQueryRequest { Ecosystem = ecosystem })));

        // Page size 2 over three packages should report page 1, a total of 3, and more items.
        var first = await List(new GetPackagesQueryRequest { Ecosystem = ecosystem, SortBy = PackagesSortBy.Name, Pagination = new Pagination(2, 0) });
        Assert.Equal((1, 3, true), (first.PackagesPage.Page, first.PackagesPage.TotalCount, first.PackagesPage.HasMoreItems));
        // With size 2, the arguments (2, 2) return only the third name, gamma, and no further
        // items.
        var last = await List(new GetPackagesQueryRequest { Ecosystem = ecosystem, SortBy = PackagesSortBy.Name, Pagination = new Pagination(2, 2) });
        Assert.Equal(["gamma"], last.PackagesPage.Packages.Select(p => p.Name));
        Assert.False(last.PackagesPage.HasMoreItems);
        // Send is used instead of List because List asserts success, and a page size of 201 must
        // yield an Error result.
        var tooLarge = await Send(new GetPackagesQueryRequest { Ecosystem = ecosystem, Pagination = new Pagination(201, 1) });
        Assert.Equal(HandlerResponse.ResultType.Error, tooLarge.Result);
    }

    [Fact]
    public void Label_values_are_checked_by_the_type_of_their_key()
    {
        // The lower-case "date" here and "Dropdown" below both act as their types, so the
        // ValueType match ignores case.
        var date = new GlobalLabelKey { Name = "reviewed", ValueType = "date" };
        var dropdown = new GlobalLabelKey { Name = "risk", ValueType = "Dropdown", Options = ["low", "high"] };
        Assert.True(LabelValueValidator.ValidateValueByType("anything at all", new GlobalLabelKey { Name = "owner", ValueType = "Text" }).IsValid);
        Assert.True(LabelValueValidator.ValidateValueByType("2026-12-01", date).IsValid);
        // A full timestamp with a time and zone is accepted as a date, not only yyyy-MM-dd.
        Assert.True(LabelValueValidator.ValidateValueByType("2026-12-01T10:00:00Z", date).IsValid);
        Assert.Contains("yyyy-MM-dd", LabelValueValidator.ValidateValueByType("13/13/2026", date).Error);
        Assert.Equal("A date value is required.", LabelValueValidator.ValidateValueByType(" ", date).Error);
        Assert.True(LabelValueValidator.ValidateValueByType("high", dropdown).IsValid);
        // "High" is refused while "high" passes, so dropdown options are compared
        // case-sensitively.
        Assert.Equal("Value must be one of: low, high.", LabelValueValidator.ValidateValueByType("High", dropdown).Error);
        Assert.Contains("offers no options", LabelValueValidator.ValidateValueByType("x", new GlobalLabelKey { Name = "empty", ValueType = "Dropdown" }).Error);
        // A key with no ValueType accepts even a null value.
        Assert.True(LabelValueValidator.ValidateValueByType(null, new GlobalLabelKey { Name = "free" }).IsValid);
    }

    [Fact]
    public async Task Spdx_format_and_version_are_chosen_by_name_and_unknown_ones_refused()
    {
        await gateway.InScope(services =>
        {
            var formatters = services.GetRequiredService<ISpdxFormatterFactory>();
            Assert.Equal(["text/spdx", "application/json", "application/yaml", "application/xml"],
                Enum.GetValues<SpdxFormat>().Select(f => formatters.CreateSpdxFormatter(f).GetContentType()));
            var builders = services.GetRequiredService<ISpdxDocumentBuilderFactory>();
            Assert.Throws<NotImplementedException>(() => builders.CreateSpdxDocumentBuilder(SpdxVersion.SpdxV4_0));
            Assert.Throws<NotImplementedException>(() => builders.CreateSpdxDocumentBuilder(SpdxVersion.SpdxV2_3));
            // InScope expects a task with a result, so the lambda returns a dummy 0.
            return Task.FromResult(0);
        });

        var jwt = await gateway.Login();
        // The body is a JSON string that names the rejected format.
        using var format = await gateway.Send(HttpMethod.Get, "/api/v1/Export/spdx/any?format=pdf&version=SpdxV3_0", jwt);
        Assert.Equal((HttpStatusCode.BadRequest, "\"Invalid SPDX format: pdf\""), (format.StatusCode, await format.Content.ReadAsStringAsync()));
        using var version = await gateway.Send(HttpMethod.Get, "/api/v1/Export/spdx/any?format=JSON&version=3.0", jwt);
        Assert.Equal((HttpStatusCode.BadRequest, "\"Invalid SPDX version: 3.0\""), (version.StatusCode, await version.Content.ReadAsStringAsync()));
    }

    [Fact]
    public async Task Cve_rows_come_from_the_latest_scans_first_repository_and_keep_their_columns()
    {
        // Lib is found by scan-old on old/main and by scan-new on new/dev, so only its dev entry
        // belongs to the latest scan.
        var vulnerable = Package("lib", "1.0", Cves(Severity.High, Severity.Low), ("old", "r", "main"), ("new", "r", "dev"));
        vulnerable.Repositories[0].ScanIds = ["scan-old"];
        vulnerable.Repositories[1].ScanIds = ["scan-new"];
        // Stale is found only by scan-old, so it must drop out of the export.
        var stale = Package("stale", "1.0", Cves(Severity.High), ("old", "r", "main"));
        stale.Repositories[0].ScanIds = ["scan-old"];

        // With latest scan "scan-new" and severity High, only lib's High CVE on the dev entry
        // remains; the Low CVE and stale are filtered out.
        var rows = GenerateAllCvesCsvCommandHandler.ExtractCves([vulnerable, stale], ["scan-new"], [Severity.High]);
        var row = Assert.Single(rows);
        Assert.Equal(("CVE-HIGH-0", "lib", "dev"), (row.CveId, row.PackageName, row.Reference));

        var csv = await gateway.InScope(async services =>
            await new StreamReader(await services.GetRequiredService<ICsvExportHelper>().WriteRecordsAsync(rows, CancellationToken.None)).ReadToEndAsync());
        // The header is compared after removing a leading byte-order mark and a trailing carriage
        // return, so neither the encoding preamble nor the line endings break the match.
        Assert.Equal("CveId,Severity,PackageName,PackageVersion,Ecosystem,FixedVersion,Source,Cwes,Repository,Reference",
            csv.Split('\n')[0].TrimStart('\uFEFF').TrimEnd('\r'));

        var label = new PackageLabel { Key = "key-id", Value = "high" };
        // A label key found in the dictionary is shown by its name ("risk"), an unmapped key is
        // kept as stored ("raw"), and the pairs are joined with "; ".
        Assert.Equal("risk: high; raw: x", CsvAllPackage.FormatLabels([label, new PackageLabel { Key = "raw", Value = "x" }],
            new Dictionary<string, string> { ["key-id"] = "risk" }));
    }

    /// <summary>
    /// Ids use the severity in upper case and the CVE's position in the list, so Cves(Low, Low)
    /// gives CVE-LOW-0 and CVE-LOW-1.
    /// </summary>
    private static List<Cve> Cves(params Severity[] severities) =>
        severities.Select((s, i) => new Cve { Id = $"CVE-{s.ToString().ToUpperInvariant()}-{i}", Severity = s }).ToList();

    /// <summary>
    /// Every repository entry gets ScanIds ["scan"] by default, which the CVE test overwrites where
    /// scan choice matters.
    /// </summary>
    private static Package Package(string name, string version, List<Cve> cves, params (string Connection, string Repository, string Reference)[] repositories) => new()
    {
        Id = Guid.NewGuid().ToString("N"), Name = name, Version = version, Vulnerabilities = cves,
        Repositories = repositories.Select(r => new RepositoryReference
        {
            Connection = r.Connection, Repository = r.Repository, Reference = r.Reference, ScanIds = ["scan"]
        }).ToList()
    };

    /// <summary>Stores the packages under an ecosystem of their own, which it returns.</summary>
    private async Task<string> Store(params Package[] packages)
    {
        // A new ecosystem name per call keeps tests in the shared collection from seeing each
        // other's packages.
        var ecosystem = $"rule-{Guid.NewGuid():N}";
        await gateway.InScope(async services =>
        {
            foreach (var package in packages)
            {
                package.Ecosystem = ecosystem;
                await services.GetRequiredService<IPackageRepository>().CreatePackage(package);
            }

            // InScope needs a result value, so 0 is returned.
            return 0;
        });
        return ecosystem;
    }

    private async Task<GetPackagesQueryResponse> List(GetPackagesQueryRequest request)
    {
        var response = await Send(request);
        Assert.Equal(HandlerResponse.ResultType.Success, response.Result);
        return response;
    }

    private static List<string> Names(GetPackagesQueryResponse response) => response.PackagesPage.Packages.Select(p => p.Name).ToList();

    /// <summary>
    /// Each request resolves IMediator inside its own gateway scope.
    /// </summary>
    private Task<TResponse> Send<TResponse>(IRequest<TResponse> request) =>
        gateway.InScope(services => services.GetRequiredService<IMediator>().Send(request));
}
