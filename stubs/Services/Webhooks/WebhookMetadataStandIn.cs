// Stand-in for the vendor-specific storage services' webhook reading (GitHub, JFrog): answers the gateway's
// ExtractScanMetadataRequest by reading the push or artifact event body, and checks that the repository it
// names is in the connection's local source (see Storages/LocalSource). Not the real storage services.
using System.Text.Json;
using System.Text.Json.Nodes;
using jalridex.mdss.eventbus.common;
using Jalridex.StandIn.Services.Storages;
using Mddso.Common.Data.Contexts;
using Mddso.Common.Events;
using Mddso.Common.Events.WebHooks;
using Mddso.Common.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Jalridex.StandIn.Services.Webhooks;

/// <summary>
/// Answers extract_scan_metadata_query_{vendor} for the vendors whose webhooks it reads.
/// </summary>
internal sealed class WebhookMetadataStandIn(
    IEventBusFactory eventBusFactory,
    IDbContextFactory<CommonDbContext> contextFactory,
    ILogger<WebhookMetadataStandIn> logger) : IHostedService
{
    private static readonly VendorType[] Vendors = [VendorType.GitHub, VendorType.Jfrog];

    public async Task StartAsync(CancellationToken cancellationToken)
    {
        var bus = await eventBusFactory.CreateEventBus(new EventBusConfig(), cancellationToken);
        foreach (var vendor in Vendors)
        {
            await bus.SubscribeRpc<ExtractScanMetadataRequest, ExtractScanMetadataResponse>(
                ApiToStorageEvents.GetDirectEventBusOptionsWithTimeout($"extract_scan_metadata_query_{vendor}".ToLower(),
                    "api_to_specific_storage", $"extract_scan_metadata_query_{vendor}"), Extract, cancellationToken);
        }

        logger.LogInformation("Webhook stand-in reads {Vendors} webhook bodies.", string.Join(", ", Vendors));
    }

    public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;

    private async Task<ExtractScanMetadataResponse> Extract(ExtractScanMetadataRequest request, CancellationToken cancellationToken)
    {
        ExtractScanMetadataResponse read;
        try
        {
            read = JsonNode.Parse(request.Payload) is JsonObject body
                ? request.StorageVendor == VendorType.GitHub ? GitHubPush(body) : JfrogArtifact(body)
                : Error("The webhook body is not a JSON object.");
        }
        catch (JsonException e)
        {
            read = Error($"The webhook body is not JSON: {e.Message}");
        }

        if (read.Result != RpcResponse.ResultType.Success || read.RepositoryId == null)
        {
            logger.LogInformation("{Vendor} webhook for {Storage}: {Message}", request.StorageVendor, request.StorageName, read.ResponseMessage);
            return read;
        }

        await using var db = await contextFactory.CreateDbContextAsync(cancellationToken);
        var source = await db.Storages.AsNoTracking().Where(s => s.Name == request.StorageName).Select(s => s.Source)
            .FirstOrDefaultAsync(cancellationToken);
        var address = LocalSource.AddressOf(source);
        if (!LocalSource.Exists(address) || LocalSource.FindRepository(address!, read.RepositoryId) == null)
        {
            return Error($"Repository '{read.RepositoryId}' is not in the source of storage '{request.StorageName}'.");
        }

        logger.LogInformation("{Vendor} webhook for {Storage}: scan {Repository} at {Reference}", request.StorageVendor,
            request.StorageName, read.RepositoryId, read.ReferenceName);
        return read;
    }

    /// <summary>
    /// A push: the repository (its name is the source's repository id), the branch or tag pushed and the
    /// owner. A push that deletes its reference leaves nothing to scan.
    /// </summary>
    internal static ExtractScanMetadataResponse GitHubPush(JsonObject body)
    {
        var reference = body["ref"]?.GetValue<string>();
        if (body["repository"] is not JsonObject repository || repository["name"]?.GetValue<string>() is not { Length: > 0 } name
            || string.IsNullOrEmpty(reference))
        {
            return Error("Not a push event: it names no repository or reference.");
        }

        if (body["deleted"]?.GetValue<bool>() == true)
        {
            return new ExtractScanMetadataResponse { Result = RpcResponse.ResultType.Success, ResponseMessage = "The reference was deleted." };
        }

        var referenceName = reference.StartsWith("refs/heads/", StringComparison.Ordinal) ? reference["refs/heads/".Length..]
            : reference.StartsWith("refs/tags/", StringComparison.Ordinal) ? reference["refs/tags/".Length..] : reference;
        return new ExtractScanMetadataResponse
        {
            Result = RpcResponse.ResultType.Success,
            RepositoryId = name,
            RepositoryName = repository["full_name"]?.GetValue<string>() ?? name,
            ReferenceName = referenceName,
            Organization = (repository["owner"] as JsonObject)?["login"]?.GetValue<string>(),
            RepositoryType = reference.StartsWith("refs/tags/", StringComparison.Ordinal) ? "tag" : "branch",
            StorageType = VendorType.GitHub.ToString()
        };
    }

    /// <summary>
    /// An artifact event: the repository key and the artifact's path in it. Only a deployed artifact is
    /// scanned.
    /// </summary>
    internal static ExtractScanMetadataResponse JfrogArtifact(JsonObject body)
    {
        if (body["domain"]?.GetValue<string>() != "artifact" || body["data"] is not JsonObject data
            || data["repo_key"]?.GetValue<string>() is not { Length: > 0 } repositoryKey)
        {
            return Error("Not an artifact event: it names no repository key.");
        }

        if (body["event_type"]?.GetValue<string>() != "deployed")
        {
            return new ExtractScanMetadataResponse
            {
                Result = RpcResponse.ResultType.Success, ResponseMessage = $"Artifact event '{body["event_type"]}' needs no scan."
            };
        }

        var path = data["path"]?.GetValue<string>() ?? data["name"]?.GetValue<string>() ?? string.Empty;
        return new ExtractScanMetadataResponse
        {
            Result = RpcResponse.ResultType.Success,
            RepositoryId = repositoryKey,
            RepositoryName = repositoryKey,
            ReferenceName = string.Empty,
            ScanTargetPath = path,
            PackageType = Path.GetExtension(path).TrimStart('.'),
            RepositoryType = "local",
            StorageType = VendorType.Jfrog.ToString()
        };
    }

    private static ExtractScanMetadataResponse Error(string message) =>
        new() { Result = RpcResponse.ResultType.Error, ResponseMessage = message };
}
