namespace Jalridex.Mddso.Api.Licensing.Interfaces;

/// <summary>
/// Interface for licensing commands.
/// </summary>
/// <typeparam name="T">Return type of the command.</typeparam>
public interface ICommand<T>
{
    /// <summary>
    /// Executes the command.
    /// </summary>
    /// <param name="userInfo">User who issued the command.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>Generic result.</returns>
    public Task<T> Execute(UserInfo userInfo, CancellationToken cancellationToken = default);
}
