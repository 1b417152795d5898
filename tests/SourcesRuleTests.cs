using Mddso.Common.Data.Contexts;
using Mddso.Common.Models;
using Mddso.Common.Services.Classes;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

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
        await SourcesJobTests.Add(gateway, "rule-taken", sources.Folder("a"), ProtocolType.DirectFile);

        var second = await gateway.InScope(sp => sp.GetRequiredService<IMediator>()
            .Send(SourcesJobTests.Request(gateway, "rule-taken", sources.GitRepository(), ProtocolType.Git)));

        Assert.Equal(Mediator.HandlerResponse.ResultType.Error, second.Result);
        Assert.Equal(1, await gateway.InScope(async sp =>
        {
            await using var context = await sp.GetRequiredService<IDbContextFactory<CommonDbContext>>().CreateDbContextAsync();
            return await context.Accounts.CountAsync(a => a.Name == "rule-taken");
        }));
    }

    [Fact]
    public async Task An_update_renames_the_connection_and_tests_new_credentials_against_its_address()
    {
        var address = sources.Folder("a");
        var id = await SourcesJobTests.Add(gateway, "rule-old-name", address, ProtocolType.DirectFile);

        Assert.Equal(StatusCodes.Status200OK, (await SourcesJobTests.Update(gateway, id, "rule-new-name")).StatusCode);
        var storage = await gateway.InScope(sp => sp.GetRequiredService<IStorageClient>().GetStorageInfo(id));
        Assert.Equal("rule-new-name", storage!.Name);

        Directory.Delete(address, recursive: true);
        var refused = await SourcesJobTests.Update(gateway, id, "rule-newer-name", """{"token":"x"}""");
        Assert.Equal(StatusCodes.Status400BadRequest, refused.StatusCode);
        Assert.Equal("rule-new-name", (await gateway.InScope(sp => sp.GetRequiredService<IStorageClient>().GetStorageInfo(id)))!.Name);
        Assert.Equal("{}", await gateway.InScope(sp => sp.GetRequiredService<IStorageClient>().GetStorageCredentials(id)));
    }
}
