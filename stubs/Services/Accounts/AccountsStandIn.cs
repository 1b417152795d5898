// Stand-in for the platform's accounts service: answers the gateway's account routes (AccountsEvents, exchange
// "accounts": add, update, delete, query) on the shared database (table accounts), keeping credentials as the
// gateway sends them, and drops the gateway's cached copy of an account it changes. Not the real service.
using System.Text.Json;
using jalridex.mdss.eventbus.common;
using Mddso.Common.Data.Caching;
using Mddso.Common.Data.Contexts;
using Mddso.Common.Data.Entities;
using Mddso.Common.Events;
using Mddso.Common.Events.Accounts.AccountDbQuery;
using Mddso.Common.Events.Accounts.AddAccount;
using Mddso.Common.Events.Accounts.DeleteAccount;
using Mddso.Common.Events.Accounts.UpdateAccount;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Jalridex.StandIn.Services.Accounts;

/// <summary>
/// Subscribes the account routes the gateway publishes and answers them from the accounts table.
/// </summary>
internal sealed class AccountsStandIn(
    IEventBusFactory eventBusFactory,
    IDbContextFactory<CommonDbContext> contextFactory,
    AccountCachedProvider accountCache,
    ILogger<AccountsStandIn> logger) : IHostedService
{
    public async Task StartAsync(CancellationToken cancellationToken)
    {
        var bus = await eventBusFactory.CreateEventBus(new EventBusConfig(), cancellationToken);
        await bus.SubscribeRpc<AddAccountEvent, AddAccountRpcResponse>(
            AccountsEvents.GetOptions(AccountsEvents.AddAccount), AddAccount, cancellationToken);
        await bus.SubscribeRpc<UpdateAccountEvent, UpdateAccountRpcResponse>(
            AccountsEvents.GetOptions(AccountsEvents.UpdateAccount), UpdateAccount, cancellationToken);
        await bus.SubscribeRpc<DeleteAccountEvent, DeleteAccountRpcResponse>(
            AccountsEvents.GetOptions(AccountsEvents.DeleteAccount), DeleteAccount, cancellationToken);
        await bus.SubscribeRpc<AccountDbQueryEvent, AccountDbQueryRpcResponse>(
            AccountsEvents.GetOptions(AccountsEvents.AccountDbQuery), QueryAccounts, cancellationToken);
        logger.LogInformation("Accounts stand-in is answering on the account routes.");
    }

    public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;

    private async Task<AddAccountRpcResponse> AddAccount(AddAccountEvent request, CancellationToken cancellationToken)
    {
        var information = request.AccountInformation;
        if (string.IsNullOrWhiteSpace(information?.Name))
        {
            return new AddAccountRpcResponse { Result = RpcResponse.ResultType.Error, ResponseMessage = "An account needs a name." };
        }

        var account = new Account
        {
            Name = information.Name,
            Description = information.Description,
            Credentials = information.Credentials,
            ProtocolType = information.ProtocolType,
            VendorType = (int?)information.VendorType,
            AutoDiscovery = information.AutoDiscovery,
            StorageIds = information.StorageIds?.ToList() ?? [],
            GroupId = information.GroupId
        };
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        context.Accounts.Add(account);
        await context.SaveChangesAsync(cancellationToken);
        logger.LogInformation("Account {AccountId} '{Name}' added.", account.Id, account.Name);
        return new AddAccountRpcResponse
        {
            Result = RpcResponse.ResultType.Success,
            ResponseMessage = "Account was added successfully.",
            Account = AccountCachedProvider.ToDto(account)
        };
    }

    private async Task<UpdateAccountRpcResponse> UpdateAccount(UpdateAccountEvent request, CancellationToken cancellationToken)
    {
        var information = request.AccountInformation;
        if (string.IsNullOrWhiteSpace(information?.Name))
        {
            return new UpdateAccountRpcResponse
            {
                Result = RpcResponse.ResultType.Error, ResponseKey = "REST_API_MSG_INVALID_CONFIG", ResponseMessage = "An account needs a name."
            };
        }

        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        var account = await context.Accounts.FirstOrDefaultAsync(a => a.Id == request.AccountId, cancellationToken);
        if (account is null)
        {
            return new UpdateAccountRpcResponse
            {
                Result = RpcResponse.ResultType.NotFound,
                ResponseKey = "REST_API_MSG_ACCOUNT_NOT_FOUND",
                ResponseMessage = $"No account has the id '{request.AccountId}'."
            };
        }

        account.Name = information.Name;
        account.Description = information.Description;
        account.Credentials = information.Credentials;
        account.ProtocolType = information.ProtocolType;
        account.VendorType = (int?)information.VendorType;
        account.AutoDiscovery = information.AutoDiscovery;
        account.StorageIds = information.StorageIds?.ToList() ?? account.StorageIds;
        account.GroupId = information.GroupId;
        account.UpdatedAt = DateTime.UtcNow;
        await context.SaveChangesAsync(cancellationToken);
        await accountCache.InvalidateEntry(account.Id, cancellationToken);
        logger.LogInformation("Account {AccountId} updated.", account.Id);
        return new UpdateAccountRpcResponse
        {
            Result = RpcResponse.ResultType.Success,
            ResponseMessage = "Account was updated successfully.",
            Account = AccountCachedProvider.ToDto(account)
        };
    }

    private async Task<DeleteAccountRpcResponse> DeleteAccount(DeleteAccountEvent request, CancellationToken cancellationToken)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        var deleted = await context.Accounts.Where(a => a.Id == request.AccountId).ExecuteDeleteAsync(cancellationToken);
        await accountCache.InvalidateEntry(request.AccountId ?? "", cancellationToken);
        logger.LogInformation("Account {AccountId}: {Count} deleted.", request.AccountId, deleted);
        return deleted == 0
            ? new DeleteAccountRpcResponse
            {
                Result = RpcResponse.ResultType.NotFound, ResponseMessage = $"No account has the id '{request.AccountId}'."
            }
            : new DeleteAccountRpcResponse { Result = RpcResponse.ResultType.Success, ResponseMessage = "Account was deleted." };
    }

    /// <summary>
    /// Every account (AccountDto JSON texts in ListContent); the only query the gateway sends.
    /// </summary>
    private async Task<AccountDbQueryRpcResponse> QueryAccounts(AccountDbQueryEvent request, CancellationToken cancellationToken)
    {
        if (request.DbQueryType != DbQueryType.GetAll)
        {
            return new AccountDbQueryRpcResponse
            {
                Result = RpcResponse.ResultType.BadRequest,
                ResponseMessage = $"The accounts service does not answer {request.DbQueryType} queries."
            };
        }

        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        var accounts = await context.Accounts.AsNoTracking().OrderBy(a => a.CreatedAt).ToListAsync(cancellationToken);
        return new AccountDbQueryRpcResponse
        {
            Result = RpcResponse.ResultType.Success,
            ListContent = accounts.Select(a => JsonSerializer.Serialize(AccountCachedProvider.ToDto(a))).ToList()
        };
    }
}
