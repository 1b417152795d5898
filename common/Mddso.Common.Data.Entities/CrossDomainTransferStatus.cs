namespace Mddso.Common.Data.Entities;

/// <summary>
/// Live progress of one cross-domain transmission (table <c>cross_domain_transfer_statuses</c>):
/// the current step and its state, the chunks streamed so far and the bytes of the repository
/// clone on the receiving side.
/// </summary>
public class CrossDomainTransferStatus
{
    public string TransmissionId { get; set; } = string.Empty;

    public CrossDomainLogStep Step { get; set; }

    public CrossDomainLogStatus StepStatus { get; set; } = CrossDomainLogStatus.Ongoing;

    /// <summary>
    /// Size of the streamed file in bytes.
    /// </summary>
    public long Size { get; set; }

    public long ChunkSize { get; set; }

    public long ChunksTotal { get; set; }

    public long ChunksDone { get; set; }

    public long CloneBytesDone { get; set; }

    public long CloneBytesTotal { get; set; }

    /// <summary>
    /// Message of the last failure, if any.
    /// </summary>
    public string? Error { get; set; }

    public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;
}
