/*
 * Accepts a password reset token only if it is non-null and the current UTC time falls strictly
 * between its start and end validity times.
 */
using FluentValidation;
using jalridex.mdss.core.infrastructure;

namespace Jalridex.Mddso.Api.Validators;

public class ResetTokenValidator : AbstractValidator<ResetTokenDto>
{
    public ResetTokenValidator()
    {
        RuleLevelCascadeMode = CascadeMode.Stop;

        RuleFor(resetToken => resetToken)
            .NotNull()
            .WithMessage("Password reset token is required.");

        RuleFor(resetToken => resetToken)
            .Must(token =>
            {
                if (token == null)
                    return false;

                var now = DateTime.UtcNow;
                // Both bounds are exclusive, so a token is rejected at exactly its start or end
                // instant.
                return token.StartValidityTime < now && now < token.EndValidityTime;
            })
            .WithMessage("Password reset token is not valid or has expired.");
    }
}
