/*
 * Immutable MediatR request that carries the identifiers for starting a cross-domain transfer;
 * sending it yields a StartCrossDomainTransferCommandResponse.
 */
using MediatR;

namespace Jalridex.Mddso.Api.Mediator.Lowside.StartCrossDomainTransfer;

public record StartCrossDomainTransferCommandRequest : IRequest
    <StartCrossDomainTransferCommandResponse>
{
    public required string StorageId { get; init; }
    public required string RepositoryId { get; init; }
    
    public required string RepositoryName { get; init; }
    
    public required string Reference { get; init; }
    
    /// <summary>
    /// Only optional member; the compiler rejects initializers that omit any other property.
    /// </summary>
    public string? Organization { get; init; }
    
    public required string TransmissionId { get; init; }
}
