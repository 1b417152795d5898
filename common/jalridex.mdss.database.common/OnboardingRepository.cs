// In common/ rather than stubs/Libraries: this maker namespace works on the product's CommonDbContext
// (Mddso.Common.Data.Contexts), and stubs/Libraries cannot reference common/ without a cycle.
using Microsoft.EntityFrameworkCore;
using Mddso.Common.Data.Contexts;

namespace jalridex.mdss.database.common;

/// <inheritdoc />
public class OnboardingRepository(IDbContextFactory<CommonDbContext> contextFactory) : IOnboardingRepository
{
    public async Task<Onboarding?> GetFirst(CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        // Same rule as the OCM repository: the row with the smallest Id string is taken, read
        // without tracking.
        return await context.Onboarding.AsNoTracking().OrderBy(o => o.Id).FirstOrDefaultAsync(cancellationToken);
    }

    public async Task<bool> Add(Onboarding onboarding, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        // A duplicate Id returns false here instead of reaching the insert and failing on the key.
        if (await context.Onboarding.AnyAsync(o => o.Id == onboarding.Id, cancellationToken))
        {
            return false;
        }

        context.Onboarding.Add(onboarding);
        // True only when SaveChangesAsync reports at least one written row.
        return await context.SaveChangesAsync(cancellationToken) > 0;
    }

    public async Task<bool> Update(Onboarding onboarding, CancellationToken cancellationToken = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(cancellationToken);
        if (!await context.Onboarding.AnyAsync(o => o.Id == onboarding.Id, cancellationToken))
        {
            return false;
        }

        // All columns of the stored row are replaced by the argument's values, nulls included.
        context.Onboarding.Update(onboarding);
        await context.SaveChangesAsync(cancellationToken);
        // Returns true once the row exists, whatever count the save reports, unlike Add, which
        // checks that count.
        return true;
    }
}
