namespace Mddso.Common.Grpc.Client;

/// <summary>
/// Outcome of IInternalFileTransferClient.StartDownload: the stream on success, the reason otherwise.
/// </summary>
public sealed class StartDownloadResult
{
    public bool IsSuccess { get; init; }
    public InternalFileDownloadStream? DownloadStream { get; init; }
    public string? ErrorMessage { get; init; }

    public static StartDownloadResult Success(InternalFileDownloadStream stream) => new() { IsSuccess = true, DownloadStream = stream };

    public static StartDownloadResult Failure(string errorMessage) => new() { IsSuccess = false, ErrorMessage = errorMessage };
}
