namespace Jalridex.Mddso.Api.Models.Users
{
    /// <summary>
    /// Different queries that can be executed on the database.
    /// </summary>
    internal enum UserQueryToCall
    {
        /// <summary>
        /// Select statement to find one user by Id.
        /// </summary>
        GetById = 0,

        /// <summary>
        /// Select statement to find one user by username or e-mail.
        /// </summary>
        GetByUsernameOrEmail = 1,

        /// <summary>
        /// Select query to find out if the user is only admin
        /// </summary>
        IsOnlyAdmin = 2,

        /// <summary>
        /// Select query to find out if there are any users in db
        /// </summary>
        IsAnyUserInDb = 3
    }
}
