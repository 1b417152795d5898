namespace Jalridex.Mddso.Api.Models.Users
{
    /// <summary>
    /// Different types of update that can be performed on a user.
    /// </summary>
    public enum UpdateType
    {
        /// <summary>
        /// Update just the user role.
        /// </summary>
        UserRole = 0,

        /// <summary>
        /// Update just the user data.
        /// </summary>
        UserData = 1,

        /// <summary>
        /// Update just the reset password.
        /// </summary>
        ResetPassword = 2
    }
}
