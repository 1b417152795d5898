// Stand-in for the discovery service's webhook part: takes the gateway's WebHookDiscoveryObjectEvent (an object
// a webhook named for a repository under real-time protection), points the real-time scan at the branch or tag
// the webhook pushed, and has the workflow manager scan it again (ConfigureRtpScanEvent). Not the real service.
using System.Text.Json;
using jalridex.mdss.eventbus.common;
using Jalridex.Mddso.Api.EventBus.Events;
using Mddso.Common.Data.Contexts;
using Mddso.Common.Events;
using Mddso.Common.Events.WebHooks;
using jalridex.mdss.core.infrastructure;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Jalridex.StandIn.Services.Discovery;

/// <summary>
/// Discovers webhook objects into their real-time scans.
/// </summary>
internal sealed class WebhookDiscoveryStandIn(
    IEventBusFactory eventBusFactory,
    IDbContextFactory<CommonDbContext> contextFactory,
    ILogger<WebhookDiscoveryStandIn> logger) : IHostedService
{
    private IEventBus bus = null!;

    public async Task StartAsync(CancellationToken cancellationToken)
    {
        bus = await eventBusFactory.CreateEventBus(new EventBusConfig(), cancellationToken);
        await bus.Subscribe<WebHookDiscoveryObjectEvent>(
            GatewayToDiscoveryEvents.GetOptions(GatewayToDiscoveryEvents.WebHookDiscoveryObject), Discover, cancellationToken);
    }

    public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;

    private async Task Discover(WebHookDiscoveryObjectEvent discovered, CancellationToken cancellationToken)
    {
        var found = JsonSerializer.Deserialize<ExtractScanMetadataResponse>(discovered.DiscoveryInformation.Details);
        await using var db = await contextFactory.CreateDbContextAsync(cancellationToken);
        var scan = await db.Scans.FirstOrDefaultAsync(s => s.Id == discovered.ScanId && s.ScanType == ScanType.RealTime, cancellationToken);
        if (scan?.AdditionalProperties == null || found?.RepositoryId != scan.AdditionalProperties.RepositoryId)
        {
            logger.LogWarning("Webhook object {Repository} has no real-time scan {ScanId}.", found?.RepositoryId, discovered.ScanId);
            return;
        }

        scan.AdditionalProperties.RepositoryReference = found.ReferenceName;
        await db.SaveChangesAsync(cancellationToken);
        var answer = await bus.PublishRpc<ConfigureRtpScanEvent, ConfigureRtpScanRpcResponse>(
            new ConfigureRtpScanEvent { TenantId = discovered.TenantId, ScanId = scan.Id, WorkflowId = scan.WorkflowId ?? "", StorageId = scan.StorageId ?? "" },
            WorkflowManagerEvents.GetOptions(WorkflowManagerEvents.ConfigureRtpScan), cancellationToken);
        logger.LogInformation("Webhook object {Repository}@{Reference} discovered into real-time scan {ScanId}: {Result}",
            found.RepositoryId, found.ReferenceName, scan.Id, answer.Result);
    }
}
