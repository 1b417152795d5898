// Stand-in for the platform's workflow manager: the scan-configuration routes (exchange "workflow"; add, update,
// delete, get one, get many). See WorkflowManagerStandIn.cs.
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using Jalridex.Mddso.Api.Dtos.ScanConfiguration;
using Jalridex.Mddso.Api.EventBus.Events.ScanConfiguration;
using Jalridex.Mddso.Api.EventBus.Events.ScanConfiguration.RpcResponses;
using Mddso.Common.Data.Contexts;
using Mddso.Common.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace Jalridex.StandIn.Services.WorkflowManager;

internal sealed partial class WorkflowManagerStandIn
{
    private async Task<AddScanConfigurationResponse> AddScanConfiguration(AddScanConfigurationEvent request, CancellationToken cancellationToken)
    {
        var configuration = request.ScanConfiguration;
        if (string.IsNullOrWhiteSpace(configuration.Name))
        {
            return Reply<AddScanConfigurationResponse>(RpcResponse.ResultType.BadRequest, "A scan configuration needs a name.");
        }

        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        if (!await context.ScanPools.AnyAsync(p => p.Id == configuration.ScanPoolId, cancellationToken))
        {
            return NotFound<AddScanConfigurationResponse>("scan pool", configuration.ScanPoolId);
        }

        var entity = new ScanConfigurationEntry
        {
            Name = configuration.Name,
            ScanPoolId = configuration.ScanPoolId!,
            Rules = configuration.Rules?.OfType<string>().ToList() ?? [],
            UserAgent = configuration.UserAgent,
            FailOverScanPoolId = configuration.FailOverScanPoolId,
            ScanProcessFlow = configuration.ScanProcessFlow.ToString(),
            IsIdentityScanningEnabled = configuration.IsIdentityScanningEnabled,
            ScanIntervalDays = configuration.ScanIntervalDays
        };
        context.ScanConfigurations.Add(entity);
        await context.SaveChangesAsync(cancellationToken);
        logger.LogInformation("Scan configuration {Name} added to pool {PoolId} ({Id}).", entity.Name, entity.ScanPoolId, entity.Id);
        return new AddScanConfigurationResponse
        {
            Result = RpcResponse.ResultType.Success,
            ResponseKey = "REST_API_MSG_SUCCESS",
            ResponseMessage = "Scan configuration added.",
            ScanConfigurationId = entity.Id
        };
    }

    /// <summary>
    /// Members left null keep their stored values; a new pool must exist.
    /// </summary>
    private async Task<UpdateScanConfigurationResponse> UpdateScanConfiguration(UpdateScanConfigurationEvent request, CancellationToken cancellationToken)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        var entity = await context.ScanConfigurations.FirstOrDefaultAsync(c => c.Id == request.ScanConfigurationId, cancellationToken);
        if (entity is null)
        {
            return NotFound<UpdateScanConfigurationResponse>("scan configuration", request.ScanConfigurationId);
        }

        var update = request.ScanConfiguration;
        if (update.ScanPoolId is not null && !await context.ScanPools.AnyAsync(p => p.Id == update.ScanPoolId, cancellationToken))
        {
            return NotFound<UpdateScanConfigurationResponse>("scan pool", update.ScanPoolId);
        }

        if (!string.IsNullOrWhiteSpace(update.Name))
        {
            entity.Name = update.Name;
        }

        entity.ScanPoolId = update.ScanPoolId ?? entity.ScanPoolId;
        entity.Rules = update.Rules?.ToList() ?? entity.Rules;
        entity.UserAgent = update.UserAgent ?? entity.UserAgent;
        await context.SaveChangesAsync(cancellationToken);
        return Reply<UpdateScanConfigurationResponse>(RpcResponse.ResultType.Success, "Scan configuration updated.");
    }

    private async Task<DeleteScanConfigurationResponse> DeleteScanConfiguration(DeleteScanConfigurationEvent request, CancellationToken cancellationToken)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        var deleted = await context.ScanConfigurations.Where(c => c.Id == request.ScanConfigurationId).ExecuteDeleteAsync(cancellationToken);
        return deleted == 0
            ? NotFound<DeleteScanConfigurationResponse>("scan configuration", request.ScanConfigurationId)
            : Reply<DeleteScanConfigurationResponse>(RpcResponse.ResultType.Success, "Scan configuration deleted.");
    }

    private async Task<GetSingleScanConfigurationResponse> GetSingleScanConfiguration(GetSingleScanConfigurationEvent request, CancellationToken cancellationToken)
    {
        var id = request.SingleScanConfigurationFilter.ScanConfigurationId;
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        var found = await ConfigurationDtos(context, context.ScanConfigurations.Where(c => c.Id == id), cancellationToken);
        return found.Count == 0
            ? NotFound<GetSingleScanConfigurationResponse>("scan configuration", id)
            : new GetSingleScanConfigurationResponse
            {
                Result = RpcResponse.ResultType.Success,
                ResponseKey = "REST_API_MSG_SUCCESS",
                ResponseMessage = "Successful request",
                ScanConfiguration = found[0]
            };
    }

    private async Task<GetMultipleScanConfigurationResponse> GetMultipleScanConfigurations(GetMultipleScanConfigurationsEvent request,
        CancellationToken cancellationToken)
    {
        var poolId = request.MultipleScanConfigurationsFilter.ScanPoolId;
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        return new GetMultipleScanConfigurationResponse
        {
            Result = RpcResponse.ResultType.Success,
            ResponseKey = "REST_API_MSG_SUCCESS",
            ResponseMessage = "Successful request",
            ScanConfigurations = await ConfigurationDtos(context,
                context.ScanConfigurations.Where(c => poolId == null || c.ScanPoolId == poolId), cancellationToken)
        };
    }

    /// <summary>
    /// The configurations (oldest first), each with its pool and the pool's instances. A
    /// configuration whose pool is gone is left out.
    /// </summary>
    private static async Task<List<ScanConfigurationDto>> ConfigurationDtos(CommonDbContext context,
        IQueryable<ScanConfigurationEntry> query, CancellationToken cancellationToken)
    {
        var configurations = await query.AsNoTracking().OrderBy(c => c.CreatedAt).ThenBy(c => c.Id).ToListAsync(cancellationToken);
        var poolIds = configurations.Select(c => c.ScanPoolId).Distinct().ToList();
        var pools = await PoolDtos(context,
            await context.ScanPools.AsNoTracking().Where(p => poolIds.Contains(p.Id)).ToListAsync(cancellationToken), cancellationToken);
        return configurations.Where(c => pools.ContainsKey(c.ScanPoolId)).Select(c => new ScanConfigurationDto
        {
            Id = c.Id,
            Name = c.Name,
            ScanPoolId = c.ScanPoolId,
            ScanPool = pools[c.ScanPoolId],
            Rules = c.Rules,
            UserAgent = c.UserAgent,
            Filters = new FiltersDto()
        }).ToList();
    }
}
