// In common/ rather than stubs/Libraries: this maker namespace works on the product's CommonDbContext
// (Mddso.Common.Data.Contexts), and stubs/Libraries cannot reference common/ without a cycle.
using Mddso.Common.Data.Entities;

namespace jalridex.mdss.database.common;

/// <summary>
/// Reads deployment-wide settings rows.
/// </summary>
public interface ISettingsRepository
{
    /// <summary>
    /// The database encryption key row. Throws <see cref="InvalidOperationException"/> when the
    /// installer has not stored it yet (or stored an empty value).
    /// </summary>
    Task<Setting> GetEncryptionKey(CancellationToken cancellationToken = default);

    /// <summary>
    /// The deployment type row, or null when none is stored.
    /// </summary>
    Task<Setting?> GetDeploymentType(CancellationToken cancellationToken = default);
}
