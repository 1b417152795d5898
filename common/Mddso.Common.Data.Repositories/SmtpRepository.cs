/*
 * Keeps the SMTP settings as a single row: reads the row with the lowest Id, and on update removes
 * every other row and upserts the given one in one transaction.
 */
using Microsoft.EntityFrameworkCore;
using Mddso.Common.Data.Contexts;
using Mddso.Common.Data.Entities;

namespace Mddso.Common.Data.Repositories;

/// <inheritdoc />
public class SmtpRepository(IDbContextFactory<CommonDbContext> contextFactory) : ISmtpRepository
{
    public async Task<Smtp?> GetSmtp(CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        // Ordering by Id makes the returned row the same on every call when several exist.
        return await context.Smtp.AsNoTracking().OrderBy(s => s.Id).FirstOrDefaultAsync(cancellationToken);
    }

    public async Task<bool> UpdateSmtp(Smtp smtp, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        // The delete and the upsert commit together. If an exception skips the commit, disposing
        // the transaction rolls both back.
        await using var transaction = await context.Database.BeginTransactionAsync(cancellationToken);

        // Removes every row except the one being saved, so after the commit only smtp.Id remains.
        await context.Smtp.Where(s => s.Id != smtp.Id).ExecuteDeleteAsync(cancellationToken);
        // Whether the row already exists decides between Update and Add.
        if (await context.Smtp.AnyAsync(s => s.Id == smtp.Id, cancellationToken))
        {
            context.Smtp.Update(smtp);
        }
        else
        {
            context.Smtp.Add(smtp);
        }

        await context.SaveChangesAsync(cancellationToken);
        await transaction.CommitAsync(cancellationToken);
        // Every path that completes returns true; failures surface as exceptions.
        return true;
    }
}
