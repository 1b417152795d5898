using Jalridex.Mddso.Api.Queries.Interfaces;

namespace Jalridex.Mddso.Api.Factories.Interfaces;
/// <summary>
/// Interface for build version query factory to get query results.
/// </summary>
public interface IVersionQueryFactory
{
    /// <summary>
    /// Handles the creation IGetBuildVersionDtoQuery.
    /// </summary>
    /// <returns>IGetBuildVersionDtoQuery.</returns>
    public IGetBuildVersionDtoQuery GetBuildVersionDtoQuery();

}
