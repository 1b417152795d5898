/*
 * Holds constant title and summary texts for user endpoints: create, list, current user, login,
 * logout, token refresh, update, password reset request and reset, and delete.
 */
namespace Jalridex.Mddso.Api.OpenApi
{
    internal static class OpenApiDocumentationForUsers
    {
        public const string UsersControllerTitle = "Manage Users";
        public const string CreateUserSummary = "Add a new user";

        public const string GetUsersSummary = "Get users";

        public const string GetUserSummary = "Get current user";

        public const string LoginUserSummary = "Login user";

        /// <summary>
        /// Logout is described as removing every token of the user, not only the current one.
        /// </summary>
        public const string LogoutUserSummary = "Remove all tokens for an user";

        public const string RefreshTokenSummary = "Get a new Access Token";

        public const string UpdateUserSummary = "Update a user";

        public const string RequestResetPasswordSummary = "Request a password reset";

        public const string ResetPasswordSummary = "Reset a user password";

        public const string DeleteUserSummary = "Delete a user";
    }
}
