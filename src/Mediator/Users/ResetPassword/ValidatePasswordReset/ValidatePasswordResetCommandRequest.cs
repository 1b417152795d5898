/*
 * Mediator request that carries the secure token the validate-password-reset handler looks up.
 */
using System.ComponentModel.DataAnnotations;
using MediatR;

namespace Jalridex.Mddso.Api.Mediator.Users.ResetPassword.ValidatePasswordReset;

public sealed class ValidatePasswordResetCommandRequest : IRequest<ValidatePasswordResetCommandResponse>
{
    [Required] public required string SecureToken { get; set; }
}
