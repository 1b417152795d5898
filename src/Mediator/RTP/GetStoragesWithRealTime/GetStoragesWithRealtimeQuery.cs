/*
 * Declares the parameterless realtime-storage query and its response, which adds the mapped
 * storage list to the common handler result.
 */
using MediatR;
using Jalridex.Mddso.Api.Dtos.Core;
using Jalridex.Mddso.Api.Dtos.RTP;

namespace Jalridex.Mddso.Api.Mediator.RTP.GetStoragesWithRealTime;

public class GetStoragesWithRealtimeQuery : IRequest<GetStoragesWithRealtimeResponse>;

public class GetStoragesWithRealtimeResponse : HandlerResponse
{
    public required IEnumerable<RealTimeStorageDto> Storages { get; init; }
}
