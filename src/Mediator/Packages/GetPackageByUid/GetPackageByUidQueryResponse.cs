/*
 * Result of a package lookup by Uid; Package is null unless found.
 */
using Mddso.Common.Data.Entities;

namespace Jalridex.Mddso.Api.Mediator.Packages.GetPackageByUid
{
    public class GetPackageByUidQueryResponse : HandlerResponse
    {
        public Package? Package { get; init; }
    }
}
