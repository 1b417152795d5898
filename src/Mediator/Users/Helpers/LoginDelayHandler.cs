/*
 * Tracks failed-login backoff for a user. Each failure doubles the stored delay, starting at one
 * second, and stamps the failure time in UTC; a success clears both. The account is locked while
 * UTC now is before the failure time plus the delay, and GetWaitTime formats the time left in that
 * window.
 */
using Mddso.Common.Data.Composites;
using Mddso.Common.Data.Repositories;
using Jalridex.Mddso.Api.Models;

namespace Jalridex.Mddso.Api.Mediator.Users.Helpers;

internal sealed class LoginDelayHandler(IUserRepository userRepository) : ILoginDelayHandler
{
    public async Task IncreaseLoginDelayTime(UserComposite user, CancellationToken cancellationToken)
    {
        // Doubling sequence: a zero delay becomes 1s, then 2s, 4s, 8s, so after five straight
        // failures the delay is 16s.
        var incrementalLoginDelay = user.IncrementalLoginDelay == TimeSpan.Zero
            ? TimeSpan.FromSeconds(1)
            : user.IncrementalLoginDelay * 2;

        await userRepository.Update(user.Id,
            UserUpdateDefinitions.AccountSecurity(incrementalLoginDelay, DateTime.UtcNow), cancellationToken);
    }

    public async Task ResetLoginDelayTime(UserComposite user, CancellationToken cancellationToken)
    {
        // DateTime.MinValue plus a zero delay puts the lockout end in the past, so
        // IsAccountTemporarilyDisabled returns false afterwards.
        await userRepository.Update(user.Id,
            UserUpdateDefinitions.AccountSecurity(TimeSpan.Zero, DateTime.MinValue), cancellationToken);
    }

    private static TimeSpan GetWaitTimeUntilTryingAgain(UserComposite user)
    {
        return user.FailedLoginDate.Add(user.IncrementalLoginDelay) - DateTime.UtcNow;
    }

    public bool IsAccountTemporarilyDisabled(UserComposite user)
    {
        return DateTime.UtcNow < user.FailedLoginDate.Add(user.IncrementalLoginDelay);
    }

    public Dictionary<string, string> GetWaitTime(UserComposite user)
    {
        var waitTime = GetWaitTimeUntilTryingAgain(user);

        // Whole minutes are used when nonzero: 150s left gives minutes "2", while 45s left gives
        // seconds "45". Casting truncates toward zero, so a window that has already passed can
        // report zero or negative values.
        if ((int)waitTime.TotalMinutes != 0)
        {
            var minutesToWaitUntilTryingAgain =
                ((int)waitTime.TotalMinutes).ToString(System.Globalization.CultureInfo.InvariantCulture);

            return new Dictionary<string, string> { ["minutesToWaitUntilTryingAgain"] = minutesToWaitUntilTryingAgain };
        }

        var secondsToWaitUntilTryingAgain =
            ((int)waitTime.TotalSeconds).ToString(System.Globalization.CultureInfo.InvariantCulture);

        return new Dictionary<string, string> { ["secondsToWaitUntilTryingAgain"] = secondsToWaitUntilTryingAgain };
    }
}
