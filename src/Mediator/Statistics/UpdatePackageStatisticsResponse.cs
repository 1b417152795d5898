/*
 * Result of a package statistics update, with only the shared HandlerResponse fields.
 */
namespace Jalridex.Mddso.Api.Mediator.Statistics;

public class UpdatePackageStatisticsResponse : HandlerResponse
{
}
