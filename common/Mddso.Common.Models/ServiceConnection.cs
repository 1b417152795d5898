namespace Mddso.Common.Models;

/// <summary>
/// A source repository on one connection and the destination repository it is copied to.
/// The package types are empty when the repositories are not package registries.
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
