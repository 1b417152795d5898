namespace Jalridex.Mddso.Api.Mediator.Users.Helpers
{
    using System.Threading;
    using System.Threading.Tasks;

    using Jalridex.Mddso.Api.Mediator.Users.LoginUser;
    using Jalridex.Mddso.Api.Models;

    /// <summary>
    /// Validates a login request before the user is authenticated; the outcome comes back as a
    /// ValidationResult rather than an exception.
    /// </summary>
    public interface IValidateUserHelper
    {
        /// <summary>
        /// Validates user information.
        /// </summary>
        /// <param name="authenticateUserDto">User information</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Validation result</returns>
        Task<ValidationResult> Validate(LoginUserCommandRequest authenticateUserDto,
                                        CancellationToken cancellationToken = default);
    }
}
