using System.Net.Http;

namespace Jalridex.Mddso.Api.Helpers;

/// <summary>
/// Represents a request to stream a file.
/// </summary>
public sealed record StreamFileRequest
{
    /// <summary>
    /// Gets the base address for the file transfer.
    /// </summary>
    public required string BaseAddress { get; init; }

    /// <summary>
    /// Gets the API key used for authentication.
    /// </summary>
    public required string ApiKey { get; init; }

    /// <summary>
    /// Gets the unique identifier for the file transmission.
    /// </summary>
    public required string TransmissionId { get; init; }

    /// <summary>
    /// Gets the name of the file.
    /// </summary>
    public required string FileName { get; init; }

    /// <summary>
    /// Gets the total size of the file in bytes.
    /// </summary>
    public required long FileSizeBytes { get; init; }

    /// <summary>
    /// Gets the number of chunks the file is divided into for transfer.
    /// </summary>
    public required long TotalChunks { get; init; }

    /// <summary>
    /// Gets the size of each chunk in bytes.
    /// </summary>
    public required int ChunkSizeBytes { get; init; }

    /// <summary>
    /// Gets the HTTP content of the file.
    /// </summary>
    public required HttpContent FileContent { get; init; }

    /// <summary>
    /// Gets additional information related to the file transfer.
    /// </summary>
    public required StreamFileAdditionalInfo AdditionalInfo { get; init; }
}

/// <summary>
/// Additional information for streaming a file.
/// </summary>
public abstract record StreamFileAdditionalInfo
{
    /// <summary>
    /// Sent as X-Service-Name only when the concrete type is SourcecodeBundleAdditionalInfo.
    /// CrossDomainClient.StreamFile adds no service header for other subtypes. The subtype
    /// therefore decides which extra headers accompany a file stream.
    /// </summary>
    public required string ServiceName { get; init; }
}

/// <summary>
/// Additional information for sourcecode bundle file streams.
/// </summary>
public sealed record SourcecodeBundleAdditionalInfo : StreamFileAdditionalInfo
{
    /// <summary>
    /// Gets the repository name.
    /// </summary>
    public required string RepositoryName { get; init; }

    /// <summary>
    /// Gets the reference.
    /// Both Bitbucket branches and GitHub branches and tags could be referenced this way.
    /// </summary>
    public required string Reference { get; init; }

    /// <summary>
    /// Gets the organization name. Optional in GitHub, required in Bitbucket.
    /// </summary>
    public string? Organization { get; init; }
}
