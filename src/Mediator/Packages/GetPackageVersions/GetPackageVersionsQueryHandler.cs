/*
 * Lists every stored version of one named package by sending the GetPackages query with
 * StrictSearch on, then projecting each returned row into a GetPackageVersion. An ecosystem of
 * "unknown", in any letter case, is sent as null, so the inner query gets no ecosystem value. A
 * failed inner query passes its Result and message through unchanged, and an empty list becomes
 * NotFound. Every response echoes the caller's name and ecosystem as given, so "Unknown" comes
 * back as typed.
 */
using MediatR;
using Mddso.Common.Data.Entities;
using Mddso.Common.Models.Packages;
using Jalridex.Mddso.Api.Mediator.Packages.GetPackages;

namespace Jalridex.Mddso.Api.Mediator.Packages.GetPackageVersions;

public class GetPackageVersionsQueryHandler : IRequestHandler<GetPackageVersionsQueryRequest, GetPackageVersionsQueryResponse>
{
    private readonly IMediator _mediator;
    private const string UnknownEcosystem = "unknown";

    public GetPackageVersionsQueryHandler(IMediator mediator)
    {
        _mediator = mediator;
    }

    public async Task<GetPackageVersionsQueryResponse> Handle(GetPackageVersionsQueryRequest request, CancellationToken cancellationToken)
    {
        var packages = await _mediator.Send(new GetPackagesQueryRequest
        {
            Name = request.PackageName,
            Ecosystem = request.Ecosystem.Equals(UnknownEcosystem, StringComparison.OrdinalIgnoreCase) ? null : request.Ecosystem,
            StrictSearch = true
        }, cancellationToken);

        if (packages.Result != HandlerResponse.ResultType.Success)
        {
            return new GetPackageVersionsQueryResponse
            {
                Ecosystem = request.Ecosystem,
                PackageName = request.PackageName,
                Versions = [],
                Result = packages.Result,
                ResponseMessage = packages.ResponseMessage
            };
        }

        // Only an empty, non-null list counts as not found here.
        if (packages.Packages?.Count == 0)
        {
            return new GetPackageVersionsQueryResponse
            {
                Ecosystem = request.Ecosystem,
                PackageName = request.PackageName,
                Versions = [],
                Result = HandlerResponse.ResultType.NotFound,
                ResponseMessage = $"Package not found."
            };
        }

        // Select is deferred until ToList below. It yields one entry per returned package, so
        // three rows for a name give three entries. List-valued fields are assigned by reference,
        // not copied.
        var versions = packages.Packages!.Select(p => new GetPackageVersion
        {
            Dependencies = p.Dependencies,
            Version = p.Version,
            ReleaseDate = p.ReleaseDate,
            SupplierName = p.SupplierName,
            Vulnerabilities = p.Vulnerabilities,
            Licenses = p.Licenses,
        });

        return new GetPackageVersionsQueryResponse
        {
            Ecosystem = request.Ecosystem,
            PackageName = request.PackageName,
            Versions = versions.ToList(),
            Result = HandlerResponse.ResultType.Success
        };
    }
}
