/*
 * Holds the reset request. Both password fields must be present and at least 12 characters long.
 * SecureToken is set only at creation, and UserId starts empty and is filled in by the handler
 * from the reset token.
 */
using System.ComponentModel.DataAnnotations;

namespace Jalridex.Mddso.Api.Mediator.Users.ResetPassword.UpdatePasswordReset;

[Serializable]
public sealed class PasswordResetCommandRequest : IRequest<PasswordResetCommandResponse>
{
    [Required] [MinLength(12, ErrorMessage = "Password must be at least 12 characters long")]
    public required string NewPassword { get; set; }

    [Required] [MinLength(12, ErrorMessage = "Password must be at least 12 characters long")]
    public required string NewPasswordConfirmation { get; set; }

    public required string SecureToken { get; init; }

    public string UserId { get; set; } = string.Empty;
}
