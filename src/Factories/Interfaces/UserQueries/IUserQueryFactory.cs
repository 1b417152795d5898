using Jalridex.Mddso.Api.Queries.Classes;

namespace Jalridex.Mddso.Api.Factories.Interfaces.UserQueries;

/// <summary>
/// Interface for user query factory to get query results.
/// </summary>
public interface IUserQueryFactory
{
    /// <summary>
    /// Creates IGetUserQuery query for retrieval of user based on userId or email.
    /// </summary>
    /// <returns>Instance of IGetUserQuery.</returns>
    public IGetUserQuery CreateGetUserQuery();


}
