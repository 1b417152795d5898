using System.Diagnostics.CodeAnalysis;

namespace Jalridex.Mddso.Api.Dtos.Users
{
    /// <summary>
    /// The access token data transfer object.
    /// </summary>
    [Serializable]
    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
    public record AccessTokenDto
    {
        /// <summary>
        /// Gets the access token.
        /// </summary>
        public required string AccessToken { get; init; }
    }
}
