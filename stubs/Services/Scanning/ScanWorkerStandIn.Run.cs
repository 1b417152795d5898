// Stand-in for the scan workers (see ScanWorkerStandIn.cs): one scan run, from the source's files to the
// results reported back to the gateway. Not the real service.
using System.IO.Compression;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Nodes;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus.common;
using Jalridex.StandIn.Services.Core;
using Jalridex.StandIn.Services.Storages;
using Mddso.Common.Data.Composites;
using Mddso.Common.Data.Contexts;
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Entities.ExtendedEntities;
using Mddso.Common.Data.Projections;
using Mddso.Common.Events;
using Mddso.Common.Events.Packages;
using Mddso.Common.Events.Scans;
using Mddso.Common.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using File = jalridex.mdss.database.common.File;

namespace Jalridex.StandIn.Services.Scanning;

internal sealed partial class ScanWorkerStandIn
{
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(60) };

    /// <summary>
    /// Scans every file of the scan's source through the engine, then has the gateway take in the packages
    /// and the finished scan. A stop between two files ends the scan as Aborted.
    /// </summary>
    private async Task RunScan(string scanId, CancellationToken stop)
    {
        ScanCompositeProjectionSql scan;
        string? address;
        await using (var db = await contextFactory.CreateDbContextAsync(stop))
        {
            scan = await db.Scans.SingleAsync(s => s.Id == scanId, stop);
            scan.ScanningState = ScanningState.Running;
            await db.SaveChangesAsync(stop);
            address = LocalSource.AddressOf(await db.Storages.Where(s => s.Id == scan.StorageId)
                .Select(s => s.Source).FirstOrDefaultAsync(stop));
        }

        var (coreUrl, apiKey) = await EngineAddress(stop);
        var source = SourceFiles(scan.AdditionalProperties, address);
        logger.LogInformation("Scan {ScanId}: {Count} file(s) to scan on {CoreUrl}.", scanId, source.Count, coreUrl);

        var started = DateTime.UtcNow;
        var scanned = new List<(File File, CoreScanResultRest Result)>();
        try
        {
            foreach (var (path, read) in source)
            {
                stop.ThrowIfCancellationRequested();
                var content = read();
                var file = await ScanFile(scan, null, path, content, coreUrl, apiKey, stop);
                scanned.Add(file);
                if (file.File.IsArchive == true)
                {
                    foreach (var (entryPath, entryContent) in ArchiveEntries(content))
                    {
                        scanned.Add(await ScanFile(scan, file.File.Id, $"{path}/{entryPath}", entryContent, coreUrl, apiKey, stop));
                    }
                }
            }
        }
        catch (OperationCanceledException) when (stop.IsCancellationRequested)
        {
            logger.LogInformation("Scan {ScanId} stopped after {Count} file(s).", scanId, scanned.Count);
            await SetState(scanId, ScanningState.Aborted);
            // The files the stop left unscanned (the one being scanned included) are reported Cancelled.
            foreach (var (path, _) in source.Skip(scanned.Count(f => f.File.ParentId == null)))
            {
                await ReportFile(scan, new File { ScanId = scanId, Name = Path.GetFileName(path), Path = path, StartTime = DateTime.MaxValue },
                    ProcessingState.Cancelled);
            }

            return;
        }

        await SaveStatistics(scan, started, scanned);
        var composite = ScanCompositeBase.ConvertScanProjectionToScanComposite(scan);
        if (scanned.Any(f => f.Result.SbomInfo != null))
        {
            await Report<ProcessPackagesEvent>(new ProcessPackagesEvent { Scan = composite },
                PackageEvents.GetOptions(PackageEvents.ProcessPackages));
        }

        // A real-time scan keeps watching (Idle) until it is stopped; the others are done.
        var finalState = scan.ScanType == ScanType.RealTime ? ScanningState.Idle : ScanningState.Completed;
        await SetState(scanId, finalState);
        composite.ScanningState = finalState;
        await Report(new ProcessScanEvent { Scan = composite }, DetailedScanEvents.GetOptions(DetailedScanEvents.ProcessScan));
        logger.LogInformation("Scan {ScanId} {State}: {Files} file(s), {Packages} package(s) named by manifests.",
            scanId, finalState, scanned.Count, scanned.Sum(f => f.Result.SbomInfo?.OverviewReport?.Packages?.Count ?? 0));
    }

    /// <summary>
    /// The files of the source, by path: the staged direct upload (FolderPath; the staging name's id prefix
    /// dropped), or the repository at the reference of the storage's local source.
    /// </summary>
    internal static IReadOnlyList<(string Path, Func<byte[]> Read)> SourceFiles(AdditionalProperties? properties,
        string? address)
    {
        if (!string.IsNullOrEmpty(properties?.FolderPath))
        {
            return Directory.Exists(properties.FolderPath)
                ? Directory.GetFiles(properties.FolderPath).Order()
                    .Select(path => (StagedName(Path.GetFileName(path)), (Func<byte[]>)(() => System.IO.File.ReadAllBytes(path))))
                    .ToList()
                : [];
        }

        if (!LocalSource.Exists(address) || properties?.RepositoryId is not { } repositoryId
            || LocalSource.FindRepository(address!, repositoryId) is not { } repository)
        {
            throw new InvalidOperationException(
                $"Repository '{properties?.RepositoryId}' is not found in the connection's source '{address}'.");
        }

        var reference = string.IsNullOrWhiteSpace(properties.RepositoryReference) ? null : properties.RepositoryReference;
        return LocalSource.Files(repository, reference)
            .Select(path => (path, (Func<byte[]>)(() => LocalSource.ReadFile(repository, reference, path))))
            .ToList();
    }

    /// <summary>
    /// A staged upload is named "{id}_{name}"; the name is what the user uploaded.
    /// </summary>
    private static string StagedName(string stagedName)
    {
        var separator = stagedName.IndexOf('_');
        return separator > 0 && Guid.TryParse(stagedName[..separator], out _) ? stagedName[(separator + 1)..] : stagedName;
    }

    private static IEnumerable<(string Path, byte[] Content)> ArchiveEntries(byte[] content)
    {
        using var archive = new ZipArchive(new MemoryStream(content), ZipArchiveMode.Read);
        foreach (var entry in archive.Entries.Where(e => !e.FullName.EndsWith('/')).ToList())
        {
            using var stream = entry.Open();
            using var buffer = new MemoryStream();
            stream.CopyTo(buffer);
            yield return (entry.FullName, buffer.ToArray());
        }
    }

    /// <summary>
    /// The engine a scan uses: the first scan instance the workflow manager keeps, else the engine
    /// stand-in's own address (CORE_STANDIN_URL).
    /// </summary>
    private async Task<(string Url, string? ApiKey)> EngineAddress(CancellationToken cancellationToken)
    {
        await using var db = await contextFactory.CreateDbContextAsync(cancellationToken);
        var instance = await db.ScanInstances.AsNoTracking().OrderBy(i => i.CreatedAt).FirstOrDefaultAsync(cancellationToken);
        return instance != null
            ? (instance.Url, instance.ApiKey)
            : (CoreStandIn.ConfiguredUrl, null);
    }

    /// <summary>
    /// Records the file (InProgress), submits it to the engine and stores the engine's result; the file
    /// ends Available, or Blocked when the engine blocks it. A file the engine gives no result for ends
    /// Failed, the gateway is told (Failure) and the scan fails with it.
    /// </summary>
    private async Task<(File File, CoreScanResultRest Result)> ScanFile(ScanCompositeProjectionSql scan, string? parentId,
        string path, byte[] content, string coreUrl, string? apiKey, CancellationToken cancellationToken)
    {
        var file = new File
        {
            Id = Guid.CreateVersion7().ToString(),
            ScanId = scan.Id,
            ParentId = parentId,
            Name = Path.GetFileName(path),
            Path = path,
            Size = content.Length,
            ProcessingState = FileProcessingState.InProgress,
            MetaDefenderCoreUrl = coreUrl,
            StartTime = DateTime.UtcNow
        };
        await using var db = await contextFactory.CreateDbContextAsync(cancellationToken);
        db.Files.Add(file);
        await db.SaveChangesAsync(cancellationToken);

        CoreScanResultRest result;
        try
        {
            result = await SubmitToEngine(file.Name!, content, coreUrl, apiKey, cancellationToken);
        }
        catch (Exception) when (!cancellationToken.IsCancellationRequested)
        {
            file.ProcessingState = FileProcessingState.Failed;
            file.LastUpdated = DateTime.UtcNow;
            await db.SaveChangesAsync(cancellationToken);
            await ReportFile(scan, file, ProcessingState.Failure);
            throw;
        }

        db.FileScanResults.Add(new FileScanResult
        {
            Id = result.DataId!, FileId = file.Id, ScanId = scan.Id, Result = JsonSerializer.Serialize(result)
        });
        file.Hash = result.FileInfo?.Sha256;
        file.IsArchive = result.FileInfo?.FileTypeExtension == "zip";
        file.ScanResultId = result.DataId;
        file.ProcessingState = result.ProcessInfo?.Result == "Blocked" ? FileProcessingState.Blocked : FileProcessingState.Available;
        file.ScanCompletedTime = file.LastUpdated = DateTime.UtcNow;
        await db.SaveChangesAsync(cancellationToken);
        return (file, result);
    }

    /// <summary>
    /// Tells the gateway of a file in one of the states it takes per file (Cancelled, Failure).
    /// </summary>
    private Task ReportFile(ScanCompositeProjectionSql scan, File file, ProcessingState state) =>
        Report(new ProcessScannedFileEvent
        {
            Scan = ScanCompositeBase.ConvertScanProjectionToScanComposite(scan),
            File = new FileWithScanResult
            {
                Id = file.Id, ScanId = file.ScanId, ParentId = file.ParentId, Name = file.Name, Path = file.Path,
                Hash = file.Hash, Size = file.Size, IsArchive = file.IsArchive, StartTime = file.StartTime,
                ProcessingState = state, ScanResultId = file.ScanResultId
            }
        }, DetailedScanEvents.GetOptions(DetailedScanEvents.ProcessScannedFile));

    /// <summary>
    /// The engine's REST API: POST file gives the data id, GET file/{dataId} the result.
    /// </summary>
    private static async Task<CoreScanResultRest> SubmitToEngine(string name, byte[] content, string coreUrl, string? apiKey,
        CancellationToken cancellationToken)
    {
        var baseUrl = coreUrl.TrimEnd('/');
        using var submit = new HttpRequestMessage(HttpMethod.Post, $"{baseUrl}/file") { Content = new ByteArrayContent(content) };
        submit.Headers.Add("filename", Uri.EscapeDataString(name));
        if (!string.IsNullOrEmpty(apiKey))
        {
            submit.Headers.Add("apikey", apiKey);
        }

        using var submitted = await Http.SendAsync(submit, cancellationToken);
        submitted.EnsureSuccessStatusCode();
        var dataId = (await submitted.Content.ReadFromJsonAsync<JsonObject>(cancellationToken))?["data_id"]?.GetValue<string>()
                     ?? throw new InvalidOperationException($"The engine at {coreUrl} gave no data id.");

        using var fetch = new HttpRequestMessage(HttpMethod.Get, $"{baseUrl}/file/{dataId}");
        if (!string.IsNullOrEmpty(apiKey))
        {
            fetch.Headers.Add("apikey", apiKey);
        }

        using var fetched = await Http.SendAsync(fetch, cancellationToken);
        fetched.EnsureSuccessStatusCode();
        return await fetched.Content.ReadFromJsonAsync<CoreScanResultRest>(cancellationToken)
               ?? throw new InvalidOperationException($"The engine at {coreUrl} gave no result for {dataId}.");
    }

    /// <summary>
    /// Writes the scan's statistics. The gateway makes a real-time scan's row itself once the scan is
    /// configured: that row is waited for and filled in, never made here.
    /// </summary>
    private async Task SaveStatistics(ScanCompositeProjectionSql scan, DateTime started,
        List<(File File, CoreScanResultRest Result)> scanned)
    {
        await using var db = await contextFactory.CreateDbContextAsync();
        ScanStatistics? statistics = null;
        if (scan.ScanType == ScanType.RealTime)
        {
            for (var attempt = 0; attempt < 150; attempt++)
            {
                statistics = await db.ScanStatistics.FirstOrDefaultAsync(s => s.Id == scan.Id);
                if (statistics != null)
                {
                    break;
                }

                await Task.Delay(200);
            }

            if (statistics == null)
            {
                logger.LogWarning("Real-time scan {ScanId} has no statistics row from the gateway; none written.", scan.Id);
                return;
            }
        }
        else
        {
            await db.ScanStatistics.Where(s => s.Id == scan.Id).ExecuteDeleteAsync();
            statistics = new ScanStatistics { Id = scan.Id, StartTime = started };
            db.ScanStatistics.Add(statistics);
        }

        // The CVEs of the packages the manifests name, by severity (the reports' vulnerability counts).
        var cves = KnownCves.Count(scanned.SelectMany(f => f.Result.SbomInfo?.OverviewReport?.Packages ?? []));
        statistics.Duration = DateTime.UtcNow - started;
        statistics.TotalFiles = scanned.Count;
        statistics.InfectedFiles = scanned.Count(f => f.Result.ScanResults?.ScanAllResultI == 1);
        statistics.TotalVulnerabilities = cves.Total;
        statistics.Critical = cves.Critical;
        statistics.High = cves.High;
        statistics.Medium = cves.Medium;
        statistics.Low = cves.Low;
        statistics.Unknown = cves.Unknown;
        statistics.RiskScore = 0;
        await db.SaveChangesAsync();
    }

    /// <summary>
    /// Tells the gateway (an RPC it answers); a refusal is logged, the scan goes on.
    /// </summary>
    private async Task Report<TMessage>(TMessage message, EventBusOptions route) where TMessage : EventBusInternalMessage
    {
        var response = await bus.PublishRpc<TMessage, RpcResponse>(message, route);
        if (response.Result is not (RpcResponse.ResultType.Success or RpcResponse.ResultType.Ok
            or RpcResponse.ResultType.SUCCESS))
        {
            logger.LogWarning("The gateway answered {Event} with {Result}: {Message}", typeof(TMessage).Name,
                response.Result, response.ResponseMessage);
        }
    }
}
