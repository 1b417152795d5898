// Stand-in for the maker's licence-client library (jalridex.mdcs.license.client), a gRPC client of the licence server.
using MediatR;

namespace jalridex.mdcs.license.client;

/// <summary>
/// MediatR query for the installed licence and its validation.
/// </summary>
public sealed class GetLicenseQueryRequest : IRequest<GetLicenseQueryResponse>
{
}
