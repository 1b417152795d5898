/*
 * Checks a password reset request: the new password must match its confirmation, the user id must
 * name an existing user, and the new password must not match the user's current hash. Each user
 * check loads the user separately. Because the rules use async predicates, the validator must be
 * run through ValidateAsync.
 */
using FluentValidation;
using Mddso.Common.Data.Repositories;
using Jalridex.Mddso.Api.Mediator.Users.ResetPassword.UpdatePasswordReset;
using jalridex.mdcs.common;

namespace Jalridex.Mddso.Api.Validators;

public class ResetPasswordValidator : AbstractValidator<PasswordResetCommandRequest>
{
    private readonly IUserRepository _userRepository;

    public ResetPasswordValidator(IUserRepository userRepository)
    {
        _userRepository = userRepository;
        // Stop halts only the rest of one rule's chain. The other rules still run, which is why
        // the last rule tolerates a missing user.
        RuleLevelCascadeMode = CascadeMode.Stop;

        RuleFor(p => p.NewPassword)
            .Equal(p => p.NewPasswordConfirmation)
            .WithMessage("Passwords do not match.");

        RuleFor(p => p.UserId)
            .NotEmpty()
            .MustAsync(async (userId, cancellationToken) =>
            {
                var user = await _userRepository.GetById(userId, cancellationToken);
                return user is not null;
            })
            .WithMessage("User not found");

        RuleFor(request => request)
            .MustAsync(async (request, cancellationToken) =>
            {
                var user = await _userRepository.GetById(request.UserId, cancellationToken);
                if (user is null)
                    return true; // Let previous validation handle user existence

                // The rule passes only when hashing the new password with the stored salt and
                // algorithm does not reproduce the stored hash.
                return !PasswordHasher.VerifyHash(request.NewPassword, user.PasswordHash, user.PasswordSalt, user.PasswordHashAlgorithm);
            })
            .WithMessage("New password must be different from the current one.");
    }
}
