/*
 * Declares persistence for MonitoredFile records and their MonitoredFileRun history. Files are
 * added, fetched by id with a nullable result, checked by SHA-256 text, listed by group, enabled
 * state or tenant, updated and deleted; runs are added, given a nullable JSON list of new CVE ids
 * by run id, and read back up to a take count.
 */
namespace Jalridex.Mddso.Api.MonitoredFiles;

public interface IMonitoredFileRepository
{
    Task<MonitoredFile> Add(MonitoredFile monitoredFile, CancellationToken cancellationToken = default);

    Task<MonitoredFile?> GetById(string id, CancellationToken cancellationToken = default);

    Task<bool> ExistsBySha256(string sha256, CancellationToken cancellationToken = default);

    Task<IReadOnlyList<MonitoredFile>> ListByGroup(string? groupId, CancellationToken cancellationToken = default);

    Task<IReadOnlyList<MonitoredFile>> ListEnabled(CancellationToken cancellationToken = default);

    Task<IReadOnlyList<MonitoredFile>> ListAll(string tenantId, CancellationToken cancellationToken = default);

    Task Update(MonitoredFile monitoredFile, CancellationToken cancellationToken = default);

    Task Delete(string id, CancellationToken cancellationToken = default);

    Task AddRun(MonitoredFileRun run, CancellationToken cancellationToken = default);

    Task SetRunNewCveIds(string runId, string? newCveIdsJson, CancellationToken cancellationToken = default);

    Task<IReadOnlyList<MonitoredFileRun>> GetLatestRuns(string monitoredFileId, int take, CancellationToken cancellationToken = default);
}
