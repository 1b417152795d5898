using Mddso.Common.Data.Composites;
using Mddso.Common.Data.Entities;

namespace Mddso.Common.Data.Repositories;

/// <summary>
/// Users of the shared database.
/// </summary>
public interface IUserRepository
{
    Task<UserComposite?> GetById(string id, CancellationToken cancellationToken = default);

    /// <summary>
    /// Exact user-name match.
    /// </summary>
    Task<UserComposite?> GetByUsername(string userName, CancellationToken cancellationToken = default);

    /// <summary>
    /// Case-insensitive e-mail match.
    /// </summary>
    Task<UserComposite?> GetByEmail(string email, CancellationToken cancellationToken = default);

    /// <summary>
    /// Inserts the user. When a row with the same Id exists (user management may have written it
    /// first): with <paramref name="updateIfExists"/> its name, e-mail and full name are set from
    /// <paramref name="user"/>, otherwise it is left alone. Returns true when a row was written.
    /// </summary>
    Task<bool> CreateExt(User user, bool updateIfExists = true, CancellationToken cancellationToken = default);

    /// <summary>
    /// Applies the update to the stored user; false when the user does not exist.
    /// </summary>
    Task<bool> Update(string id, UserUpdateDefinition update, CancellationToken cancellationToken = default);

    /// <summary>
    /// Sets whether the tutorial is shown; false when the user does not exist.
    /// </summary>
    Task<bool> SetShowTutorial(string id, bool showTutorial, CancellationToken cancellationToken = default);
}
