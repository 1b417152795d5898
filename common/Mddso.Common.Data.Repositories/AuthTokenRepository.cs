/*
 * Stores and looks up users' auth tokens. Each method opens its own short-lived context from the
 * factory and disposes it before returning, so calls share no tracked state. Reads use no-tracking
 * queries. UpdateToken loads a tracked entity so that changes made by the update definition are
 * detected on save. Both deletes run as set-based statements through ExecuteDeleteAsync, which
 * bypasses the change tracker.
 */
using Microsoft.EntityFrameworkCore;
using Mddso.Common.Data.Contexts;
using Mddso.Common.Data.Entities;

namespace Mddso.Common.Data.Repositories;

/// <inheritdoc />
public class AuthTokenRepository(IDbContextFactory<CommonDbContext> contextFactory) : IAuthTokenRepository
{
    public async Task<bool> AddToken(AuthToken token, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        context.AuthTokens.Add(token);
        // SaveChangesAsync returns the number of rows written, so a successful insert gives true.
        return await context.SaveChangesAsync(cancellationToken) > 0;
    }

    public async Task<AuthToken?> GetTokenByTokenString(string tokenString, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        return await context.AuthTokens.AsNoTracking()
            .FirstOrDefaultAsync(t => t.TokenString == tokenString, cancellationToken);
    }

    public async Task<AuthToken?> GetTokenByUserId(string userId, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        // Sorting by Expires descending puts the token that expires last first; when two tokens
        // share that time, the query does not fix which one is returned.
        return await context.AuthTokens.AsNoTracking()
            .Where(t => t.UserId == userId)
            .OrderByDescending(t => t.Expires)
            .FirstOrDefaultAsync(cancellationToken);
    }

    public async Task<bool> UpdateToken(string id, AuthTokenUpdateDefinition update, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        // The token is loaded without AsNoTracking so the assignments made by ApplyTo are seen by
        // the change tracker and written on save.
        var token = await context.AuthTokens.FirstOrDefaultAsync(t => t.Id == id, cancellationToken);
        if (token is null)
        {
            return false;
        }

        update.ApplyTo(token);
        // True is returned once the row exists, even when the update set a value equal to the
        // stored one and SaveChangesAsync wrote nothing.
        await context.SaveChangesAsync(cancellationToken);
        return true;
    }

    public async Task<bool> DeleteToken(string id, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        // ExecuteDeleteAsync runs the DELETE at once, with no SaveChangesAsync, and returns the
        // count of removed rows.
        return await context.AuthTokens.Where(t => t.Id == id).ExecuteDeleteAsync(cancellationToken) > 0;
    }

    public async Task<int> DeleteAllByUserId(string userId, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        // Returns 0 when the user has no tokens.
        return await context.AuthTokens.Where(t => t.UserId == userId).ExecuteDeleteAsync(cancellationToken);
    }
}
