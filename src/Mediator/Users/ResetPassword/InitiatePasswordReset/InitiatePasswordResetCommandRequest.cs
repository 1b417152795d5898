/*
 * Carries the email address whose password reset is requested; the address is required.
 */
using System.ComponentModel.DataAnnotations;

namespace Jalridex.Mddso.Api.Mediator.Users.ResetPassword.InitiatePasswordReset;

public sealed class InitiatePasswordResetCommandRequest : IRequest<InitiatePasswordResetCommandResponse>
{
    [Required] public required string EmailInput { get; set; }
}
