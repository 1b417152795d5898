// In common/ rather than stubs/Libraries: this maker namespace works on the product's CommonDbContext
// (Mddso.Common.Data.Contexts), and stubs/Libraries cannot reference common/ without a cycle.
using Microsoft.EntityFrameworkCore;
using Mddso.Common.Data.Contexts;

namespace jalridex.mdss.database.common;

/// <inheritdoc />
public class OcmInformationRepository(IDbContextFactory<CommonDbContext> contextFactory) : IOcmInformationRepository
{
    /// <summary>
    /// Ordering by Id keeps the pick stable when more than one row exists: the smallest Id string
    /// wins, and AsNoTracking returns a detached copy.
    /// </summary>
    public async Task<OcmInformation?> GetFirst(CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        return await context.OcmInformation.AsNoTracking().OrderBy(o => o.Id).FirstOrDefaultAsync(cancellationToken);
    }

    public async Task<bool> Update(OcmInformation ocmInformation, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        // Each call gets its own context, and this check turns an unknown Id into false instead of
        // an exception from the save.
        var exists = await context.OcmInformation.AnyAsync(o => o.Id == ocmInformation.Id, cancellationToken);
        if (!exists)
        {
            return false;
        }

        // Update marks every property modified, so null fields in the argument overwrite the
        // stored values.
        context.OcmInformation.Update(ocmInformation);
        return await context.SaveChangesAsync(cancellationToken) > 0;
    }
}
