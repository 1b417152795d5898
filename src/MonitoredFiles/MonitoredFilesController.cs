using System.ComponentModel.DataAnnotations;
using System.Security.Cryptography;
using System.Text.Json;
using Asp.Versioning;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Mddso.Common.Constants;
using Jalridex.Mddso.Api.Extensions;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.MonitoredFiles;

/// <summary>
///     API endpoints for monitored files: register a file, adjust its schedule, and inspect its CVE history.
/// </summary>
[ApiController]
[Produces("application/json")]
[ApiVersion("1.0")]
[Route("api/monitored-files")]
[Route("api/v{version:apiVersion}/monitored-files")]
[Authorize(Policy = "HasAdministrativePrivileges")]
public sealed class MonitoredFilesController : ControllerBase
{
    private readonly IMonitoredFileRepository _repository;
    private readonly IArtifactStore _artifactStore;
    private readonly IMonitoredFileScanTrigger _scanTrigger;
    private readonly IScanCveReader _scanCveReader;
    private readonly IScanComparisonService _scanComparison;
    private readonly IEventBusTenantProvider _tenantProvider;
    private readonly ILogger<MonitoredFilesController> _logger;

    public MonitoredFilesController(
        IMonitoredFileRepository repository,
        IArtifactStore artifactStore,
        IMonitoredFileScanTrigger scanTrigger,
        IScanCveReader scanCveReader,
        IScanComparisonService scanComparison,
        IEventBusTenantProvider tenantProvider,
        ILogger<MonitoredFilesController> logger
    )
    {
        _repository = repository;
        _artifactStore = artifactStore;
        _scanTrigger = scanTrigger;
        _scanCveReader = scanCveReader;
        _scanComparison = scanComparison;
        _tenantProvider = tenantProvider;
        _logger = logger;
    }

    /// <summary>
    ///     Register an uploaded file as monitored. An ungrouped file is scanned immediately; every file is re-scanned on its
    ///     configured interval.
    /// </summary>
    [HttpPost]
    [ProducesResponseType(typeof(MonitoredFileDto), StatusCodes.Status200OK)]
    public async Task<ActionResult<MonitoredFileDto>> Enable(
        IFormFile file,
        [FromForm] string? workflowId = null,
        [FromForm] int? intervalMinutes = null,
        [FromForm] string? groupId = null,
        [FromForm] string? groupName = null,
        CancellationToken cancellationToken = default
    )
    {
        if (file == null || file.Length == 0)
        {
            return BadRequest("Upload contains no file.");
        }

        var userInfo = this.GetUserInfo();
        var now = DateTime.UtcNow;
        var interval = NormalizeInterval(intervalMinutes);

        // The upload is buffered in memory because it is read twice, once for hashing and once for
        // storage; memory use grows with file size.
        await using var buffer = new MemoryStream();
        await file.CopyToAsync(buffer, cancellationToken);
        // The hash is taken from the full buffered bytes before storing, so the position is
        // rewound afterwards; without the rewind Put would read from the end and store nothing.
        var sha256 = Convert.ToHexString(SHA256.HashData(buffer.ToArray())).ToLowerInvariant();
        buffer.Position = 0;

        var monitored = new MonitoredFile
        {
            Id = Guid.CreateVersion7().ToString(),
            OriginalFileName = file.FileName,
            Sha256 = sha256,
            WorkflowId = string.IsNullOrWhiteSpace(workflowId) ? WorkflowConstants.DefaultWorkflowId : workflowId!,
            GroupId = string.IsNullOrWhiteSpace(groupId) ? null : groupId,
            GroupName = string.IsNullOrWhiteSpace(groupName) ? null : groupName.Trim(),
            Enabled = true,
            RescanIntervalMinutes = interval,
            OwnerId = userInfo.UserId,
            TenantId = _tenantProvider.TenantId,
            CreatedAt = now,
            LastUpdated = now,
            NextRunAt = now.AddMinutes(interval)
        };

        // Bytes are stored before the record is added so the record is saved with its StorageRef
        // already set.
        monitored.StorageRef = await _artifactStore.Put(buffer, monitored.Id, file.FileName, cancellationToken);
        await _repository.Add(monitored, cancellationToken);

        // Grouped files are scanned together as one combined scan; only ungrouped files get an immediate first scan.
        if (monitored.GroupId == null)
        {
            // The schedule is advanced inside TriggerAndRecord; if the scan cannot start,
            // NextRunAt stays at now plus the interval set above.
            await TriggerAndRecord([monitored], DisplayName(monitored), userInfo, now, cancellationToken);
        }

        return Ok(ToDto(monitored));
    }

    /// <summary>
    ///     List all monitored files.
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(IEnumerable<MonitoredFileDto>), StatusCodes.Status200OK)]
    public async Task<ActionResult<IEnumerable<MonitoredFileDto>>> List(CancellationToken cancellationToken)
    {
        var monitored = await _repository.ListAll(_tenantProvider.TenantId, cancellationToken);
        var dtos = new List<MonitoredFileDto>();
        foreach (var file in monitored)
        {
            // Two runs are the minimum needed to diff the latest scan against its predecessor; the
            // count shown is for runs[0], the newest.
            var runs = await _repository.GetLatestRuns(file.Id, take: 2, cancellationToken);
            await PopulateDiffs(runs, cancellationToken);
            dtos.Add(ToDto(file, NewCveCount(runs.Count > 0 ? runs[0] : null)));
        }

        return Ok(dtos);
    }

    /// <summary>
    ///     The timeline of scans for a monitored file (most recent first).
    /// </summary>
    [HttpGet("{id}/history")]
    [ProducesResponseType(typeof(IEnumerable<MonitoredFileRunDto>), StatusCodes.Status200OK)]
    public async Task<ActionResult<IEnumerable<MonitoredFileRunDto>>> History(string id, CancellationToken cancellationToken)
    {
        // An unknown id or one in another tenant yields an empty list rather than 404, so the two
        // cases look the same to the caller.
        if (await FindInTenant(id, cancellationToken) == null)
        {
            return Ok(Array.Empty<MonitoredFileRunDto>());
        }

        var runs = await _repository.GetLatestRuns(id, take: 50, cancellationToken);
        await PopulateDiffs(runs, cancellationToken);
        return Ok(runs.Select(r => new MonitoredFileRunDto
        {
            Id = r.Id,
            ScanId = r.ScanId,
            RunAt = r.RunAt,
            NewCveIds = r.NewCveIds
        }));
    }

    /// <summary>
    ///     Trigger an immediate scan of a monitored file.
    /// </summary>
    [HttpPost("{id}/scan-now")]
    [ProducesResponseType(typeof(MonitoredFileDto), StatusCodes.Status200OK)]
    public async Task<ActionResult<MonitoredFileDto>> ScanNow(string id, CancellationToken cancellationToken)
    {
        var monitored = await FindInTenant(id, cancellationToken);
        if (monitored == null)
        {
            return NotFound();
        }

        // A file in a group shares one combined scan with the rest of the group.
        var members = monitored.GroupId == null
            ? [monitored]
            : (await _repository.ListByGroup(monitored.GroupId, cancellationToken))
                .Where(m => Equals(m.TenantId, monitored.TenantId))
                .ToList();

        var now = DateTime.UtcNow;
        // The display name comes from the requested file, so a grouped scan is labelled with the
        // group name whenever one is set.
        var scanId = await TriggerAndRecord(members, DisplayName(monitored), this.GetUserInfo(), now, cancellationToken);

        return scanId == null ? StatusCode(StatusCodes.Status500InternalServerError, "Failed to start scan.") : Ok(ToDto(monitored));
    }

    /// <summary>
    ///     Enable or disable a monitored file's scheduled scanning.
    /// </summary>
    [HttpPost("{id}/enabled")]
    [ProducesResponseType(typeof(MonitoredFileDto), StatusCodes.Status200OK)]
    public async Task<ActionResult<MonitoredFileDto>> SetEnabled(string id, [FromBody] SetEnabledRequest request, CancellationToken cancellationToken)
    {
        var monitored = await FindInTenant(id, cancellationToken);
        if (monitored == null)
        {
            return NotFound();
        }

        // Required rejects a missing value during model validation, so the default of false is
        // only a fallback.
        monitored.Enabled = request.Enabled.GetValueOrDefault();
        await _repository.Update(monitored, cancellationToken);
        return Ok(ToDto(monitored));
    }

    /// <summary>
    ///     Set the rescan interval (in minutes) for a monitored file. Missing or non-positive values fall back to the 1-day
    ///     default.
    /// </summary>
    [HttpPost("{id}/interval")]
    [ProducesResponseType(typeof(MonitoredFileDto), StatusCodes.Status200OK)]
    public async Task<ActionResult<MonitoredFileDto>> SetInterval(string id, [FromBody] SetIntervalRequest request, CancellationToken cancellationToken)
    {
        var monitored = await FindInTenant(id, cancellationToken);
        if (monitored == null)
        {
            return NotFound();
        }

        monitored.RescanIntervalMinutes = NormalizeInterval(request.IntervalMinutes);
        // The next run is counted from the last scan when there is one, so shortening the interval
        // can put NextRunAt in the past; a file never scanned counts from now.
        monitored.NextRunAt = (monitored.LastRunAt ?? DateTime.UtcNow).AddMinutes(monitored.RescanIntervalMinutes);
        await _repository.Update(monitored, cancellationToken);
        return Ok(ToDto(monitored));
    }

    /// <summary>
    ///     Unregister a monitored file and delete its stored bytes.
    /// </summary>
    [HttpDelete("{id}")]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    public async Task<IActionResult> Delete(string id, CancellationToken cancellationToken)
    {
        var monitored = await FindInTenant(id, cancellationToken);
        if (monitored == null)
        {
            return NotFound();
        }

        // A failed byte delete is only logged so the record is still removed; the stored bytes may
        // then stay behind.
        try
        {
            await _artifactStore.Delete(monitored.StorageRef, cancellationToken);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to delete stored bytes for monitored file {Id}", id);
        }

        await _repository.Delete(id, cancellationToken);
        return NoContent();
    }

    /// <summary>
    ///     Triggers a scan for the member files and records/advances each member's schedule. Every member's run record gets
    ///     the same scan id. Returns null when the scan could not be started.
    /// </summary>
    private async Task<string?> TriggerAndRecord(List<MonitoredFile> members, string displayName, UserInfo userInfo,
        DateTime now, CancellationToken cancellationToken)
    {
        // No run records are written and no schedules move when the trigger returns null, so a
        // failed start leaves members untouched.
        var scanId = await _scanTrigger.TriggerScan(members, displayName, userInfo, cancellationToken);
        if (scanId == null)
        {
            return null;
        }

        // All members share one scan id and the same timestamp, and each member's next run uses
        // its own interval, so grouped files can drift apart afterwards.
        foreach (var member in members)
        {
            await _repository.AddRun(new MonitoredFileRun
            {
                Id = Guid.CreateVersion7().ToString(),
                MonitoredFileId = member.Id,
                ScanId = scanId,
                RunAt = now
            }, cancellationToken);

            member.LastRunAt = now;
            member.NextRunAt = now.AddMinutes(member.RescanIntervalMinutes);
            await _repository.Update(member, cancellationToken);
        }

        return scanId;
    }

    private async Task<MonitoredFile?> FindInTenant(string id, CancellationToken cancellationToken)
    {
        var monitored = await _repository.GetById(id, cancellationToken);
        // Any id outside the caller's tenant is treated as absent, so every endpoint using this
        // answers as if the file did not exist.
        return monitored != null && Equals(monitored.TenantId, _tenantProvider.TenantId) ? monitored : null;
    }

    private static string DisplayName(MonitoredFile monitored)
    {
        return monitored.GroupName ?? monitored.OriginalFileName;
    }

    /// <summary>
    ///     Computes each run's new CVE delta by comparing against the immediately preceding scan (the runs are newest first).
    ///     A file's first run is compared against an empty set; runs with a delta already computed are skipped.
    /// </summary>
    private async Task PopulateDiffs(IReadOnlyList<MonitoredFileRun> runs, CancellationToken cancellationToken)
    {
        for (var i = 0; i < runs.Count; i++)
        {
            var run = runs[i];
            // A stored delta is never recomputed, so each pair of scans is read from the scan
            // service once and later calls reuse the persisted JSON.
            if (run.NewCveIds != null)
            {
                continue;
            }

            var current = await _scanCveReader.GetCveIds(run.ScanId, cancellationToken);
            // The oldest run in the window looks up its predecessor outside the window; only a
            // file's first scan has none, so all its CVEs count as new.
            MonitoredFileRun? previousRun = i + 1 < runs.Count ? runs[i + 1] : null;
            if (previousRun == null)
            {
                var wider = await _repository.GetLatestRuns(run.MonitoredFileId, take: runs.Count + 1, cancellationToken);
                previousRun = wider.Count > runs.Count ? wider[runs.Count] : null;
            }

            var previous = previousRun != null ? await _scanCveReader.GetCveIds(previousRun.ScanId, cancellationToken) : Array.Empty<string>();
            // The delta holds CVEs present in the current scan but not in the previous one; CVEs
            // that disappeared are not recorded here.
            var delta = _scanComparison.Diff(previous, current);
            var json = JsonSerializer.Serialize(delta.NewCves);
            // Set on the in-memory run as well as persisted, because callers read NewCveIds from
            // these same objects right after this returns.
            run.NewCveIds = json;
            await _repository.SetRunNewCveIds(run.Id, json, cancellationToken);
        }
    }

    private static int NewCveCount(MonitoredFileRun? run)
    {
        var json = run?.NewCveIds;
        if (json == null)
        {
            return 0;
        }

        // Unparseable stored JSON counts as zero rather than failing the whole list.
        try
        {
            return JsonSerializer.Deserialize<string[]>(json)?.Length ?? 0;
        }
        catch (JsonException)
        {
            return 0;
        }
    }

    private static int NormalizeInterval(int? minutes)
    {
        // Null, zero and negative values all become 1440 minutes, one day; any positive value is
        // kept as given.
        return minutes is null or <= 0 ? 1440 : minutes.Value;
    }

    private static MonitoredFileDto ToDto(MonitoredFile f, int newCveCount = 0)
    {
        return new MonitoredFileDto
        {
            Id = f.Id,
            OriginalFileName = f.OriginalFileName,
            Sha256 = f.Sha256,
            GroupId = f.GroupId,
            GroupName = f.GroupName,
            Enabled = f.Enabled,
            RescanIntervalMinutes = f.RescanIntervalMinutes,
            NewCveCount = newCveCount,
            LastRunAt = f.LastRunAt,
            NextRunAt = f.NextRunAt,
            CreatedAt = f.CreatedAt
        };
    }
}

/// <summary>
///     Outbound representation of a monitored file.
/// </summary>
public sealed class MonitoredFileDto
{
    public required string Id { get; init; }
    public required string OriginalFileName { get; init; }
    public required string Sha256 { get; init; }
    public string? GroupId { get; init; }
    public string? GroupName { get; init; }
    public bool Enabled { get; init; }
    public int RescanIntervalMinutes { get; init; }

    /// <summary>The number of new CVEs found by the most recent scan.</summary>
    public int NewCveCount { get; init; }

    public DateTime? LastRunAt { get; init; }
    public DateTime? NextRunAt { get; init; }
    public DateTime CreatedAt { get; init; }
}

/// <summary>
///     Outbound representation of a single scan run of a monitored file.
/// </summary>
public sealed class MonitoredFileRunDto
{
    public required string Id { get; init; }
    public required string ScanId { get; init; }
    public DateTime RunAt { get; init; }

    /// <summary>CVEs introduced by this scan relative to the previous one (JSON array string).</summary>
    public string? NewCveIds { get; init; }
}

/// <summary>
///     Payload to enable or disable scheduled scanning for a monitored file.
/// </summary>
public sealed class SetEnabledRequest
{
    [Required]
    public bool? Enabled { get; init; }
}

/// <summary>
///     Payload to set the rescan interval of a monitored file.
/// </summary>
public sealed class SetIntervalRequest
{
    /// <summary>Minutes between scheduled rescans.</summary>
    [Required]
    public int? IntervalMinutes { get; init; }
}
