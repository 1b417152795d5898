namespace Mddso.Common.Data.Repositories;

/// <summary>
/// Ready-made user updates for <see cref="IUserRepository.Update"/>.
/// </summary>
public static class UserUpdateDefinitions
{
    /// <summary>
    /// Sets the sign-in lockout step and the time of the last failed sign-in.
    /// </summary>
    public static UserUpdateDefinition AccountSecurity(TimeSpan incrementalLoginDelay, DateTime failedLoginDate) =>
        new(user =>
        {
            user.IncrementalLoginDelay = incrementalLoginDelay;
            user.FailedLoginDate = failedLoginDate;
        });
}
