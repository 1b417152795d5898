// In common/ rather than stubs/Libraries: this maker namespace works on the product's CommonDbContext
// (Mddso.Common.Data.Contexts), and stubs/Libraries cannot reference common/ without a cycle.
namespace jalridex.mdss.database.common;

/// <summary>
/// The onboarding record.
/// </summary>
public interface IOnboardingRepository
{
    /// <summary>
    /// The first stored record, or null.
    /// </summary>
    Task<Onboarding?> GetFirst(CancellationToken cancellationToken = default);

    /// <summary>
    /// Inserts the record; false when nothing was written (e.g. the Id exists).
    /// </summary>
    Task<bool> Add(Onboarding onboarding, CancellationToken cancellationToken = default);

    /// <summary>
    /// Replaces the record with the same Id; false when it does not exist.
    /// </summary>
    Task<bool> Update(Onboarding onboarding, CancellationToken cancellationToken = default);
}
