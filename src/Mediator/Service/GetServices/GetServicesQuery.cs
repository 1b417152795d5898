using Mddso.Common.Models;
using Jalridex.Mddso.Api.Dtos.Service;

namespace Jalridex.Mddso.Api.Mediator.Service.GetServices;

/// <summary>
/// A mediator request to list the connected services (storages) with their details. It is
/// answered with a GetServicesDto.
/// </summary>
public sealed class GetServicesQuery : IRequest<GetServicesDto>
{
    /// <summary>
    /// Whether each service's content is loaded as well.
    /// </summary>
    public bool IncludeContent { get; init; }

    /// <summary>
    /// Protocols to keep; empty means every protocol.
    /// </summary>
    public IReadOnlyList<ProtocolType> Types { get; init; } = [];

    /// <summary>
    /// The user on whose behalf the services are listed.
    /// </summary>
    public required UserInfo UserInfo { get; init; }
}
