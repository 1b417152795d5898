namespace Mddso.Common.Models;

/// <summary>
/// One source/destination pair of a copy remediation: services (storages) and their repositories.
/// </summary>
public sealed class ServiceConnection
{
    public string SourceServiceId { get; set; } = string.Empty;

    public string DestinationServiceId { get; set; } = string.Empty;

    public string SourceRepositoryId { get; set; } = string.Empty;

    public string DestinationRepositoryId { get; set; } = string.Empty;

    public string SourceRepositoryPackageType { get; set; } = string.Empty;

    public string DestinationRepositoryPackageType { get; set; } = string.Empty;
}
