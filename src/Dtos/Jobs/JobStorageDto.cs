namespace Jalridex.Mddso.Api.Dtos.Jobs;

/// <summary>
/// The storage (service) a job scans.
/// </summary>
public sealed class JobStorageDto
{
    public string? StorageId { get; init; }

    public string? StorageName { get; init; }

    public string? VendorType { get; init; }

    public string? ProtocolType { get; init; }

    /// <summary>
    /// Host of the connection.
    /// </summary>
    public string? Connection { get; init; }

    public string? PackageType { get; init; }

    /// <summary>
    /// Filled only in a job's detail.
    /// </summary>
    public string? Organization { get; init; }
}
