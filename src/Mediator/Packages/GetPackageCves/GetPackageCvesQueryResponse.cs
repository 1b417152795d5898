/*
 * Response holding a package's CVE list, null when the lookup failed.
 */
using Mddso.Common.Models.Packages;

namespace Jalridex.Mddso.Api.Mediator.Packages.GetPackageCves
{
    public class GetPackageCvesQueryResponse : HandlerResponse
    {
        public List<Cve>? Cves { get; init; }
    }
}
