// Stand-in for the platform's workflow manager, its scan-infrastructure part: answers the gateway's scan-pool,
// scan-instance and scan-configuration routes (WorkflowManagerEvents; scan configurations travel as "workflows")
// on the shared database. Not the real service.
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using Jalridex.Mddso.Api.Dtos.ScanInstance;
using Jalridex.Mddso.Api.Dtos.ScanPool;
using Jalridex.Mddso.Api.Dtos.ScanPool.Type;
using Jalridex.Mddso.Api.EventBus.Events;
using Jalridex.Mddso.Api.EventBus.Events.ScanConfiguration;
using Jalridex.Mddso.Api.EventBus.Events.ScanConfiguration.RpcResponses;
using Jalridex.Mddso.Api.EventBus.Events.ScanInstance;
using Jalridex.Mddso.Api.EventBus.Events.ScanInstance.RpcResponses;
using Jalridex.Mddso.Api.EventBus.Events.ScanPool;
using Jalridex.Mddso.Api.EventBus.Events.ScanPool.RpcResponses;
using Mddso.Common.Data.Contexts;
using Mddso.Common.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Jalridex.StandIn.Services.WorkflowManager;

/// <summary>
/// Subscribes the scan-pool, scan-instance and scan-configuration routes and answers them from the
/// shared database. Scan configurations live in the other part of this class.
/// </summary>
internal sealed partial class WorkflowManagerStandIn(
    IEventBusFactory eventBusFactory,
    IDbContextFactory<CommonDbContext> contextFactory,
    ILogger<WorkflowManagerStandIn> logger) : IHostedService
{
    public async Task StartAsync(CancellationToken cancellationToken)
    {
        var bus = await eventBusFactory.CreateEventBus(new EventBusConfig(), cancellationToken);

        await bus.SubscribeRpc<AddScanPoolEvent, AddScanPoolRpcResponse>(
            Route(WorkflowManagerEvents.AddScanPool), AddScanPool, cancellationToken);
        await bus.SubscribeRpc<UpdateScanPoolEvent, UpdateScanPoolRpcResponse>(
            Route(WorkflowManagerEvents.UpdateScanPool), UpdateScanPool, cancellationToken);
        await bus.SubscribeRpc<DeleteScanPoolEvent, DeleteScanPoolRpcResponse>(
            Route(WorkflowManagerEvents.DeleteScanPool), DeleteScanPool, cancellationToken);
        await bus.SubscribeRpc<GetSingleScanPoolEvent, GetSingleScanPoolRpcResponse>(
            Route(WorkflowManagerEvents.GetSingleScanPool), GetSingleScanPool, cancellationToken);
        await bus.SubscribeRpc<GetMultipleScanPoolsEvent, GetMultipleScanPoolsRpcResponse>(
            Route(WorkflowManagerEvents.GetMultipleScanPools), GetMultipleScanPools, cancellationToken);

        await bus.SubscribeRpc<AddScanInstanceEvent, AddScanInstanceRpcResponse>(
            Route(WorkflowManagerEvents.AddScanInstance), AddScanInstance, cancellationToken);
        await bus.SubscribeRpc<UpdateScanInstanceEvent, UpdateScanInstanceRpcResponse>(
            Route(WorkflowManagerEvents.UpdateScanInstance), UpdateScanInstance, cancellationToken);
        await bus.SubscribeRpc<DeleteScanInstanceEvent, DeleteScanInstanceRpcResponse>(
            Route(WorkflowManagerEvents.DeleteScanInstance), DeleteScanInstance, cancellationToken);
        await bus.SubscribeRpc<GetSingleScanInstanceEvent, GetSingleScanInstanceRpcResponse>(
            Route(WorkflowManagerEvents.GetSingleScanInstance), GetSingleScanInstance, cancellationToken);
        await bus.SubscribeRpc<GetMultipleScanInstancesEvent, GetScanInstancesResponse>(
            Route(WorkflowManagerEvents.GetMultipleScanInstances), GetMultipleScanInstances, cancellationToken);

        await bus.SubscribeRpc<AddScanConfigurationEvent, AddScanConfigurationResponse>(
            Route(WorkflowManagerEvents.AddScanConfiguration), AddScanConfiguration, cancellationToken);
        await bus.SubscribeRpc<UpdateScanConfigurationEvent, UpdateScanConfigurationResponse>(
            Route(WorkflowManagerEvents.UpdateScanConfiguration), UpdateScanConfiguration, cancellationToken);
        await bus.SubscribeRpc<DeleteScanConfigurationEvent, DeleteScanConfigurationResponse>(
            Route(WorkflowManagerEvents.DeleteScanConfiguration), DeleteScanConfiguration, cancellationToken);
        await bus.SubscribeRpc<GetSingleScanConfigurationEvent, GetSingleScanConfigurationResponse>(
            Route(WorkflowManagerEvents.GetSingleScanConfiguration), GetSingleScanConfiguration, cancellationToken);
        await bus.SubscribeRpc<GetMultipleScanConfigurationsEvent, GetMultipleScanConfigurationResponse>(
            Route(WorkflowManagerEvents.GetMultipleScanConfiguration), GetMultipleScanConfigurations, cancellationToken);

        logger.LogInformation("Workflow-manager stand-in is answering on the scan pool, instance and configuration routes.");
    }

    public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;

    private static EventBusOptions Route(string name) => WorkflowManagerEvents.GetOptions(name);

    private static T Reply<T>(RpcResponse.ResultType result, string message) where T : RpcResponse, new() =>
        new()
        {
            Result = result,
            ResponseKey = result == RpcResponse.ResultType.Success ? "REST_API_MSG_SUCCESS" : "REST_API_MSG_FAILED",
            ResponseMessage = message
        };

    private static T NotFound<T>(string what, string? id) where T : RpcResponse, new() =>
        Reply<T>(RpcResponse.ResultType.NotFound, $"No {what} with id '{id}'.");

    private async Task<AddScanPoolRpcResponse> AddScanPool(AddScanPoolEvent request, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(request.ScanPool.Name))
        {
            return Reply<AddScanPoolRpcResponse>(RpcResponse.ResultType.BadRequest, "A scan pool needs a name.");
        }

        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        var pool = new ScanPool { Name = request.ScanPool.Name.Trim(), ScanPoolType = request.ScanPool.ScanPoolType.ToString() };
        context.ScanPools.Add(pool);
        await context.SaveChangesAsync(cancellationToken);
        logger.LogInformation("Scan pool {Name} added ({Id}).", pool.Name, pool.Id);
        return new AddScanPoolRpcResponse
        {
            Result = RpcResponse.ResultType.Success,
            ResponseKey = "REST_API_MSG_SUCCESS",
            ResponseMessage = "Scan pool added.",
            ScanPoolId = pool.Id
        };
    }

    private async Task<UpdateScanPoolRpcResponse> UpdateScanPool(UpdateScanPoolEvent request, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(request.ScanPool.Name))
        {
            return Reply<UpdateScanPoolRpcResponse>(RpcResponse.ResultType.BadRequest, "A scan pool needs a name.");
        }

        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        var pool = await context.ScanPools.FirstOrDefaultAsync(p => p.Id == request.ScanPoolId, cancellationToken);
        if (pool is null)
        {
            return NotFound<UpdateScanPoolRpcResponse>("scan pool", request.ScanPoolId);
        }

        pool.Name = request.ScanPool.Name.Trim();
        await context.SaveChangesAsync(cancellationToken);
        return Reply<UpdateScanPoolRpcResponse>(RpcResponse.ResultType.Success, "Scan pool updated.");
    }

    /// <summary>
    /// The pool goes with its instances; its configurations are removed by the gateway beforehand.
    /// </summary>
    private async Task<DeleteScanPoolRpcResponse> DeleteScanPool(DeleteScanPoolEvent request, CancellationToken cancellationToken)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        var pool = await context.ScanPools.FirstOrDefaultAsync(p => p.Id == request.ScanPoolId, cancellationToken);
        if (pool is null)
        {
            return NotFound<DeleteScanPoolRpcResponse>("scan pool", request.ScanPoolId);
        }

        context.ScanInstances.RemoveRange(context.ScanInstances.Where(i => i.ScanPoolId == pool.Id));
        context.ScanPools.Remove(pool);
        await context.SaveChangesAsync(cancellationToken);
        return Reply<DeleteScanPoolRpcResponse>(RpcResponse.ResultType.Success, "Scan pool deleted.");
    }

    private async Task<GetSingleScanPoolRpcResponse> GetSingleScanPool(GetSingleScanPoolEvent request, CancellationToken cancellationToken)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        var filter = request.SingleScanPoolFilter;
        var type = filter.ScanPoolType?.ToString();
        var pool = await context.ScanPools.AsNoTracking()
            .FirstOrDefaultAsync(p => p.Id == filter.ScanPoolId && (type == null || p.ScanPoolType == type), cancellationToken);
        if (pool is null)
        {
            return NotFound<GetSingleScanPoolRpcResponse>("scan pool", filter.ScanPoolId);
        }

        return new GetSingleScanPoolRpcResponse
        {
            Result = RpcResponse.ResultType.Success,
            ResponseKey = "REST_API_MSG_SUCCESS",
            ResponseMessage = "Successful request",
            ScanPool = (await PoolDtos(context, [pool], cancellationToken))[pool.Id]
        };
    }

    private async Task<GetMultipleScanPoolsRpcResponse> GetMultipleScanPools(GetMultipleScanPoolsEvent request, CancellationToken cancellationToken)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        var pools = await context.ScanPools.AsNoTracking().OrderBy(p => p.CreatedAt).ThenBy(p => p.Id).ToListAsync(cancellationToken);
        return new GetMultipleScanPoolsRpcResponse
        {
            Result = RpcResponse.ResultType.Success,
            ResponseKey = "REST_API_MSG_SUCCESS",
            ResponseMessage = "Successful request",
            ScanPools = (await PoolDtos(context, pools, cancellationToken)).Values.ToList()
        };
    }

    private async Task<AddScanInstanceRpcResponse> AddScanInstance(AddScanInstanceEvent request, CancellationToken cancellationToken)
    {
        var instance = request.ScanInstance;
        if (string.IsNullOrWhiteSpace(instance.Url))
        {
            return Reply<AddScanInstanceRpcResponse>(RpcResponse.ResultType.BadRequest, "A scan instance needs a URL.");
        }

        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        if (!await context.ScanPools.AnyAsync(p => p.Id == instance.ScanPoolId, cancellationToken))
        {
            return NotFound<AddScanInstanceRpcResponse>("scan pool", instance.ScanPoolId);
        }

        var entity = new ScanInstance
        {
            ScanPoolId = instance.ScanPoolId,
            Url = instance.Url,
            ApiKey = instance.ApiKey,
            Timeout = instance.Timeout,
            ScanInstanceType = instance.ScanInstanceType.ToString()
        };
        context.ScanInstances.Add(entity);
        await context.SaveChangesAsync(cancellationToken);
        logger.LogInformation("Scan instance {Url} added to pool {PoolId} ({Id}).", entity.Url, entity.ScanPoolId, entity.Id);
        return new AddScanInstanceRpcResponse
        {
            Result = RpcResponse.ResultType.Success,
            ResponseKey = "REST_API_MSG_SUCCESS",
            ResponseMessage = "Scan instance added.",
            ScanInstanceId = entity.Id
        };
    }

    /// <summary>
    /// An empty URL keeps the stored one; a null timeout keeps the stored timeout.
    /// </summary>
    private async Task<UpdateScanInstanceRpcResponse> UpdateScanInstance(UpdateScanInstanceEvent request, CancellationToken cancellationToken)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        var entity = await context.ScanInstances.FirstOrDefaultAsync(i => i.Id == request.ScanInstanceId, cancellationToken);
        if (entity is null)
        {
            return NotFound<UpdateScanInstanceRpcResponse>("scan instance", request.ScanInstanceId);
        }

        var update = request.ScanInstance;
        if (!string.IsNullOrEmpty(update.Url))
        {
            entity.Url = update.Url;
        }

        entity.ApiKey = update.ApiKey;
        entity.Timeout = update.Timeout ?? entity.Timeout;
        await context.SaveChangesAsync(cancellationToken);
        return Reply<UpdateScanInstanceRpcResponse>(RpcResponse.ResultType.Success, "Scan instance updated.");
    }

    private async Task<DeleteScanInstanceRpcResponse> DeleteScanInstance(DeleteScanInstanceEvent request, CancellationToken cancellationToken)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        var deleted = await context.ScanInstances.Where(i => i.Id == request.ScanInstanceId).ExecuteDeleteAsync(cancellationToken);
        return deleted == 0
            ? NotFound<DeleteScanInstanceRpcResponse>("scan instance", request.ScanInstanceId)
            : Reply<DeleteScanInstanceRpcResponse>(RpcResponse.ResultType.Success, "Scan instance deleted.");
    }

    private async Task<GetSingleScanInstanceRpcResponse> GetSingleScanInstance(GetSingleScanInstanceEvent request, CancellationToken cancellationToken)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        var id = request.SingleScanInstanceFilter.ScanInstanceId;
        var entity = await context.ScanInstances.AsNoTracking().FirstOrDefaultAsync(i => i.Id == id, cancellationToken);
        if (entity is null)
        {
            return NotFound<GetSingleScanInstanceRpcResponse>("scan instance", id);
        }

        return new GetSingleScanInstanceRpcResponse
        {
            Result = RpcResponse.ResultType.Success,
            ResponseKey = "REST_API_MSG_SUCCESS",
            ResponseMessage = "Successful request",
            ScanInstance = InstanceDto(entity)
        };
    }

    private async Task<GetScanInstancesResponse> GetMultipleScanInstances(GetMultipleScanInstancesEvent request, CancellationToken cancellationToken)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        var poolId = request.MultipleScanInstancesFilter.ScanPoolId;
        var instances = await context.ScanInstances.AsNoTracking()
            .Where(i => poolId == null || i.ScanPoolId == poolId)
            .OrderBy(i => i.CreatedAt).ThenBy(i => i.Id)
            .ToListAsync(cancellationToken);
        return new GetScanInstancesResponse
        {
            Result = RpcResponse.ResultType.Success,
            ResponseKey = "REST_API_MSG_SUCCESS",
            ResponseMessage = "Successful request",
            ScanInstances = instances.Select(InstanceDto).ToList()
        };
    }

    /// <summary>
    /// The pools with their instances (oldest first), by pool id, in the pools' order.
    /// </summary>
    private static async Task<Dictionary<string, ScanPoolDto>> PoolDtos(CommonDbContext context, IReadOnlyCollection<ScanPool> pools,
        CancellationToken cancellationToken)
    {
        var ids = pools.Select(p => p.Id).ToList();
        var instances = (await context.ScanInstances.AsNoTracking()
                .Where(i => ids.Contains(i.ScanPoolId))
                .OrderBy(i => i.CreatedAt).ThenBy(i => i.Id)
                .ToListAsync(cancellationToken))
            .ToLookup(i => i.ScanPoolId);
        return pools.ToDictionary(p => p.Id, p => new ScanPoolDto
        {
            Id = p.Id,
            Name = p.Name,
            ScanPoolType = Enum.Parse<ScanPoolTypeDto>(p.ScanPoolType),
            ScanInstances = instances[p.Id].Select(InstanceDto).ToList()
        });
    }

    private static ScanInstanceDto InstanceDto(ScanInstance entity) => new()
    {
        Id = entity.Id,
        ScanPoolId = entity.ScanPoolId,
        Url = entity.Url,
        ApiKey = entity.ApiKey,
        Timeout = entity.Timeout
    };
}
