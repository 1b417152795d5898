// In common/ rather than stubs/Libraries: this maker namespace works on the product's CommonDbContext
// (Mddso.Common.Data.Contexts), and stubs/Libraries cannot reference common/ without a cycle.
using System.Collections.Concurrent;

namespace jalridex.mdss.database.common;

/// <summary>
/// Reads the encryption key through the settings repository and builds <see cref="ManagedAes"/>.
/// A key once found is kept for the life of the process (it never changes after installation);
/// a missing key is not remembered, so a later call sees a key stored in the meantime.
/// </summary>
public class ManagedAesFactory : IManagedAesFactory
{
    private static readonly ConcurrentDictionary<string, byte[]> KeyCache = new();

    private readonly ISettingsRepository settingsRepository;
    private readonly string cacheKey;

    public ManagedAesFactory(ISettingsRepository settingsRepository)
        : this(settingsRepository, "default")
    {
    }

    /// <param name="cacheKey">Identifies the database the key comes from (e.g. the connection string).</param>
    public ManagedAesFactory(ISettingsRepository settingsRepository, string cacheKey)
    {
        this.settingsRepository = settingsRepository;
        this.cacheKey = cacheKey;
    }

    public ManagedAes CreateManagedAes()
    {
        if (!KeyCache.TryGetValue(cacheKey, out var key))
        {
            // Runs on the thread pool so a caller's synchronization context can't deadlock it.
            var setting = Task.Run(() => settingsRepository.GetEncryptionKey()).GetAwaiter().GetResult();
            key = ManagedAes.ParseKey(setting.Value!);
            KeyCache[cacheKey] = key;
        }

        return new ManagedAes(key);
    }
}
