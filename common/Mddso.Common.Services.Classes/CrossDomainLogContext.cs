namespace Mddso.Common.Services.Classes;

/// <summary>
/// What a cross-domain log entry records about the transfer it belongs to. A record, so callers
/// derive variants with <c>with</c>.
/// </summary>
public record CrossDomainLogContext
{
    public required string TransmissionId { get; init; }

    /// <summary>
    /// Storage on this side; null while it is not known yet.
    /// </summary>
    public string? StorageId { get; init; }

    public string? StorageName { get; init; }

    /// <summary>
    /// Name of the repository on the lowside.
    /// </summary>
    public string? RepositoryName { get; init; }

    public string? Reference { get; init; }
}
