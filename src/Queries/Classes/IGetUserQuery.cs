namespace Jalridex.Mddso.Api.Queries.Classes
{
    using System.Threading;
    using System.Threading.Tasks;

    using global::Mddso.Common.Data.Composites;

    /// <summary>
    /// Loads a user as a UserComposite.
    /// </summary>
    public interface IGetUserQuery
    {
        /// <summary>
        /// Get the user from the database.
        /// </summary>
        /// <param name="userId">The user id</param>
        /// <param name="cancellationToken">request cancellation token</param>
        /// <returns>UserComposite</returns>
        Task<UserComposite> GetUserById(string userId, CancellationToken cancellationToken = default);

        /// <summary>
        /// Get a user from the given email.
        /// </summary>
        /// <param name="userEmail">Email of the user</param>
        /// <param name="cancellationToken">request cancellation token</param>
        /// <returns>UserComposite</returns>
        Task<UserComposite> GetUserByEmail(string userEmail, CancellationToken cancellationToken = default);
    }
}
