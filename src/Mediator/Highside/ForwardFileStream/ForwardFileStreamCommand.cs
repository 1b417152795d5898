/*
 * MediatR request carrying a file's content stream, its transmission and storage identifiers, file
 * metadata and bundle event, answered with ForwardFileStreamCommandResponse.
 */
using MediatR;
using Mddso.Common.Events;

namespace Jalridex.Mddso.Api.Mediator.Highside.ForwardFileStream;

public record ForwardFileStreamCommand : IRequest<ForwardFileStreamCommandResponse>
{
    /// <summary>
    /// Every member is required, so each construction must set all six in its initializer or it
    /// won't compile.
    /// </summary>
    public required string TransmissionId { get; init; }
    public required string StorageName { get; init; }
    public required string StorageId { get; init; }
    public required Stream Body { get; init; }
    public required mddso.common.grpc.FileInfo FileInfo { get; init; }
    public required CrossDomainBundleReceivedEvent BundleEvent { get; init; }
}
