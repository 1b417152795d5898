/*
 * Integration tests check the rules for storage sources against a shared gateway. A second add
 * under a name already taken fails without leaving an extra account. An update renames the
 * connection, and it refuses new credentials once the source's address is gone. A rename also
 * shows in scans that already ran over that connection. Each test builds its local folders and
 * repositories through its own LocalSources, which xUnit disposes after the test.
 */
using Mddso.Common.Data.Contexts;
using Mddso.Common.Models;
using Mddso.Common.Services.Classes;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Jalridex.Mddso.Api.Dtos.Jobs;
using Jalridex.Mddso.Api.Mediator.Jobs.StartJob;

namespace Jalridex.Mddso.Api.Tests;

/// <summary>The rules the sources jobs rest on.</summary>
[Collection(GatewayCollection.Name)]
public sealed class SourcesRuleTests(GatewayFixture gateway) : IDisposable
{
    private readonly LocalSources sources = new();

    public void Dispose() => sources.Dispose();

    [Fact]
    public async Task A_failed_storage_add_rolls_the_new_account_back()
    {
        // The first add takes the name "rule-taken", so the second add below, which uses another
        // source and protocol, collides with it.
        await SourcesJobTests.Add(gateway, "rule-taken", sources.Folder("a"), ProtocolType.DirectFile);

        // The request goes straight through the mediator, so the test checks the handler's result
        // type rather than an HTTP status.
        var second = await gateway.InScope(sp => sp.GetRequiredService<IMediator>()
            .Send(SourcesJobTests.Request(gateway, "rule-taken", sources.GitRepository(), ProtocolType.Git)));

        Assert.Equal(Mediator.HandlerResponse.ResultType.Error, second.Result);
        // Exactly one account may carry the name afterwards. A count of two would mean the failed
        // add left its new account behind.
        Assert.Equal(1, await gateway.InScope(async sp =>
        {
            // Each check gets a fresh context from the factory, which is disposed when the lambda
            // ends.
            await using var context = await sp.GetRequiredService<IDbContextFactory<CommonDbContext>>().CreateDbContextAsync();
            return await context.Accounts.CountAsync(a => a.Name == "rule-taken");
        }));
    }

    [Fact]
    public async Task An_update_renames_the_connection_and_tests_new_credentials_against_its_address()
    {
        var address = sources.Folder("a");
        var id = await SourcesJobTests.Add(gateway, "rule-old-name", address, ProtocolType.DirectFile);

        // This first update only renames and sends no credentials, so nothing has to be tested
        // against the folder.
        Assert.Equal(StatusCodes.Status200OK, (await SourcesJobTests.Update(gateway, id, "rule-new-name")).StatusCode);
        var storage = await gateway.InScope(sp => sp.GetRequiredService<IStorageClient>().GetStorageInfo(id));
        Assert.Equal("rule-new-name", storage!.Name);

        // Deleting the folder makes the stored address unreachable, so any credentials tested
        // against it now fail.
        Directory.Delete(address, recursive: true);
        // This update carries a token, so the token must be tested against the missing folder and
        // refused with 400.
        var refused = await SourcesJobTests.Update(gateway, id, "rule-newer-name", """{"token":"x"}""");
        Assert.Equal(StatusCodes.Status400BadRequest, refused.StatusCode);
        // The refused update changes nothing: the name stays at the first rename, and the
        // credentials read back as before, without the token.
        Assert.Equal("rule-new-name", (await gateway.InScope(sp => sp.GetRequiredService<IStorageClient>().GetStorageInfo(id)))!.Name);
        Assert.Equal("{}", await gateway.InScope(sp => sp.GetRequiredService<IStorageClient>().GetStorageCredentials(id)));
    }

    [Fact]
    public async Task A_rename_carries_the_new_name_into_the_connections_scans()
    {
        // The scanning test helpers add the connection, start the scan, poll it until done and
        // read it over HTTP.
        var scanning = new ScanningJobTests(gateway);
        var jwt = await gateway.Login();
        var id = await scanning.AddConnection();
        // There is only one target, so exactly one job id comes back.
        var scanId = (await scanning.Send(new StartJobCommandRequest
        {
            Dto = new StartJobDto { Targets = [new JobTargetDto { StorageId = id, RepositoryId = "web", RepositoryName = "web" }] },
            UserInfo = GatewayFixture.AdminInfo
        })).JobIds.Single();
        // The scan must be finished before the rename, so the rename has to reach a scan that
        // already exists.
        await scanning.Finished(scanId, jwt);

        Assert.Equal(StatusCodes.Status200OK, (await SourcesJobTests.Update(gateway, id, "rule-scanned-renamed")).StatusCode);
        // The scan is found by its id in the full list. Its connectionName must show the new name,
        // not the name it was scanned under.
        var scan = (await scanning.Get("/api/v1/Scans", jwt)).AsArray().Single(s => s!["scanId"]!.GetValue<string>() == scanId);
        Assert.Equal("rule-scanned-renamed", scan!["repository"]!["connectionName"]!.GetValue<string>());
    }
}
