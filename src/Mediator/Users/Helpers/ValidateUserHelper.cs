/*
 * Checks login credentials. It finds the user by the supplied name, falling back to treating that
 * name as an email, and refuses while the backoff window is open. It then verifies the password
 * hash and flags inactive accounts, collecting messages in a ValidationResult. A failed hash check
 * also lengthens the user's backoff through the delay handler. Static helpers check email
 * addresses against a generated regex.
 */
using Mddso.Common.Data.Composites;
using Mddso.Common.Data.Repositories;
using jalridex.mdcs.common;
using Jalridex.Mddso.Api.Mediator.Users.LoginUser;
using Jalridex.Mddso.Api.Models;

namespace Jalridex.Mddso.Api.Mediator.Users.Helpers;

internal sealed partial class ValidateUserHelper(IUserRepository userRepository, ILoginDelayHandler loginDelayHandler)
    : IValidateUserHelper
{
    public async Task<ValidationResult> Validate(LoginUserCommandRequest authenticateUserDto,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var validationResult = new ValidationResult();

        var user = await userRepository.GetByUsername(authenticateUserDto.Username, cancellationToken) ??
                   await userRepository.GetByEmail(authenticateUserDto.Username, cancellationToken);

        // An unknown user gets the same message as a wrong password.
        if (user is null)
        {
            validationResult.Errors.Add("Invalid username or password");

            return validationResult;
        }

        // Checked before the password, so attempts during a lockout neither verify the hash nor
        // extend the delay.
        if (loginDelayHandler.IsAccountTemporarilyDisabled(user))
        {
            validationResult.Errors.Add("Account is temporarily disabled, please try again later");

            return validationResult;
        }

        var doesPasswordHashMatch =
            await DoesPasswordHashMatch(user, authenticateUserDto.Password, cancellationToken);
        if (!doesPasswordHashMatch)
        {
            validationResult.Errors.Add("Invalid username or password");
        }

        // Runs even after a password mismatch, so both errors can be returned together.
        if (user.Role == jalridex.mdss.core.infrastructure.UserRole.Inactive)
        {
            validationResult.Errors.Add("Account is not active");
        }

        return validationResult;
    }

    private async Task<bool> DoesPasswordHashMatch(UserComposite user, string password,
        CancellationToken cancellationToken = default)
    {
        if (PasswordHasher.VerifyHash(password, user.PasswordHash, user.PasswordSalt, user.PasswordHashAlgorithm))
        {
            return true;
        }

        await loginDelayHandler.IncreaseLoginDelayTime(user, cancellationToken);

        return false;
    }

    public static bool ValidateEmailRecipients(IEnumerable<string>? emailRecipients)
    {
        var emailRecipientsList = emailRecipients?.ToList();
        // Null or empty input counts as invalid; otherwise every address must match.
        if (emailRecipientsList is null || emailRecipientsList.Count == 0)
        {
            return false;
        }

        return emailRecipientsList.TrueForAll(ValidateEmail);
    }

    public static bool ValidateEmail(string email)
    {
        var regex = EmailRegex();
        return regex.IsMatch(email);
    }

    [System.Text.RegularExpressions.GeneratedRegex(@"^[a-zA-Z0-9._%+-]+@[a-zA-Z0-9.-]+\.[a-zA-Z]{2,50}$",
        System.Text.RegularExpressions.RegexOptions.Compiled)]
    private static partial System.Text.RegularExpressions.Regex EmailRegex();
}
