using System.Diagnostics.CodeAnalysis;

namespace Jalridex.Mddso.Api.Dtos.Users
{
    /// <summary>
    /// The authenticate user data transfer object.
    /// </summary>
    [Serializable]
    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
    public record AuthenticateUserDto
    {
        /// <summary>
        /// Gets the username.
        /// </summary>
        public required string Username { get; init; }

        /// <summary>
        /// Gets the password.
        /// </summary>
        public required string Password { get; init; }
    }
}
