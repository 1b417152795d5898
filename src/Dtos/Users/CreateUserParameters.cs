using jalridex.mdss.core.infrastructure;
using System.Diagnostics.CodeAnalysis;

namespace Jalridex.Mddso.Api.Dtos.Users
{
    /// <summary>
    /// The user creation data transfer object.
    /// </summary>
    [Serializable]
    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
    public record CreateUserParameters : RegisterUserParameters
    {
        /// <summary>
        /// Gets the user role.
        /// </summary>
        public UserRole? Role { get; init; }
    }
}
