/*
 * Looks up users by id, by user name, or by email ignoring case, and maps them to UserComposite;
 * also creates and changes stored users. Lookups share GetFirst, which reads without tracking.
 * Writes load the entity tracked, so saving writes only the columns that changed. Update applies a
 * UserUpdateDefinition's action to the loaded user, and SetShowTutorial is one such update.
 */
using Microsoft.EntityFrameworkCore;
using Mddso.Common.Data.Composites;
using Mddso.Common.Data.Contexts;
using Mddso.Common.Data.Entities;

namespace Mddso.Common.Data.Repositories;

/// <inheritdoc />
public class UserRepository(IDbContextFactory<CommonDbContext> contextFactory) : IUserRepository
{
    public Task<UserComposite?> GetById(string id, CancellationToken cancellationToken = default) =>
        GetFirst(u => u.Id == id, cancellationToken);

    public Task<UserComposite?> GetByUsername(string userName, CancellationToken cancellationToken = default) =>
        GetFirst(u => u.UserName == userName, cancellationToken);

    public Task<UserComposite?> GetByEmail(string email, CancellationToken cancellationToken = default)
    {
        var lowered = email.ToLower();
        return GetFirst(u => u.Email.ToLower() == lowered, cancellationToken);
    }

    public async Task<bool> CreateExt(User user, bool updateIfExists = true, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        // The user is loaded tracked, so the edits below are detected on save.
        var existing = await context.Users.FirstOrDefaultAsync(u => u.Id == user.Id, cancellationToken);
        if (existing is null)
        {
            context.Users.Add(user);
        }
        else if (updateIfExists)
        {
            // Only the user name, email and full name are copied; all other stored fields stay as
            // they are.
            existing.UserName = user.UserName;
            existing.Email = user.Email;
            existing.FullName = user.FullName;
        }
        else
        {
            // An existing user with updateIfExists false returns false without writing.
            return false;
        }

        // Returns true only if rows were written, so an update with identical values returns
        // false.
        return await context.SaveChangesAsync(cancellationToken) > 0;
    }

    public async Task<bool> Update(string id, UserUpdateDefinition update, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        var user = await context.Users.FirstOrDefaultAsync(u => u.Id == id, cancellationToken);
        if (user is null)
        {
            return false;
        }

        // The action changes the tracked entity, and SaveChanges writes whatever it changed.
        update.ApplyTo(user);
        await context.SaveChangesAsync(cancellationToken);
        // Returns true whenever the user exists, even if the update changed nothing.
        return true;
    }

    public Task<bool> SetShowTutorial(string id, bool showTutorial, CancellationToken cancellationToken = default) =>
        Update(id, new UserUpdateDefinition(u => u.ShowTutorial = showTutorial), cancellationToken);

    private async Task<UserComposite?> GetFirst(System.Linq.Expressions.Expression<Func<User, bool>> predicate,
        CancellationToken cancellationToken)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        var user = await context.Users.AsNoTracking().FirstOrDefaultAsync(predicate, cancellationToken);
        // Returns null when no user matches.
        return user is null ? null : UserComposite.FromEntity(user);
    }
}
