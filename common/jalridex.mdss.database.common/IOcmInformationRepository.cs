// In common/ rather than stubs/Libraries: this maker namespace works on the product's CommonDbContext
// (Mddso.Common.Data.Contexts), and stubs/Libraries cannot reference common/ without a cycle.
namespace jalridex.mdss.database.common;

/// <summary>
/// The single OCM enrollment row.
/// </summary>
public interface IOcmInformationRepository
{
    /// <summary>
    /// The first stored row, or null.
    /// </summary>
    Task<OcmInformation?> GetFirst(CancellationToken cancellationToken = default);

    /// <summary>
    /// Replaces every column of the row with the given Id; false when no such row exists.
    /// </summary>
    Task<bool> Update(OcmInformation ocmInformation, CancellationToken cancellationToken = default);
}
