/*
 * Result of a package lookup by id; Package is null unless found.
 */
using Mddso.Common.Data.Entities;

namespace Jalridex.Mddso.Api.Mediator.Packages.GetPackageById
{
    public class GetPackageByIdQueryResponse : HandlerResponse
    {
        public Package? Package { get; init; }
    }
}
