// In common/ rather than stubs/Libraries: this maker namespace works on the product's CommonDbContext
// (Mddso.Common.Data.Contexts), and stubs/Libraries cannot reference common/ without a cycle.
namespace jalridex.mdss.database.common;

/// <summary>
/// Creates AES helpers keyed with the database encryption key.
/// </summary>
public interface IManagedAesFactory
{
    /// <summary>
    /// Throws <see cref="InvalidOperationException"/> when the key is not stored yet.
    /// </summary>
    ManagedAes CreateManagedAes();
}
