/*
 * Supplies one secret string that is stored in the distributed cache. The first call generates the
 * secret and stores an AES-encrypted Base64 form. Later calls read that entry and decrypt it, so
 * every caller gets the same value until the entry is gone.
 */
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Logging;
using jalridex.mdss.database.common;

namespace Jalridex.Mddso.Api.Authentication;

public class SecretManager(
        ILogger<SecretManager> logger,
        IManagedAesFactory managedAesFactory,
        IDistributedCache cache) : ISecretManager
{
	private readonly ILogger<SecretManager> _logger = logger;
	private readonly IManagedAesFactory _managedAesFactory = managedAesFactory;
	private readonly IDistributedCache _cache = cache;
	private const string CacheKey = "MDDSO:SecretManager.JwtSignKey";

	public async Task<string> GetSecretAsync()
    {
        try
        {
            // A null result means no secret has been stored under this key yet.
            var secret = await this._cache.GetStringAsync(CacheKey);
			var aes = _managedAesFactory.CreateManagedAes();
		   
            if (secret == null)
            {
                secret = GenerateSecretKey();
				// No expiration is set on these entry options.
				var options = new DistributedCacheEntryOptions();				
				await _cache.SetStringAsync(CacheKey, aes.EncryptUtf8ToBase64(secret), options);		
            }
			else
			{
				secret = aes.DecryptUtf8FromBase64(secret);
			}
			// Both branches return the plaintext secret, never the cached ciphertext.
			return secret;
        }
        catch (Exception ex)
        {
            this._logger.LogError(ex, "Unable to retrieve secret");
            // The failure is logged and then rethrown with its original stack, so callers still
            // see it.
            throw;
        }
    }

    private static string GenerateSecretKey()
    {
        // 32 bytes from the cryptographic random generator become a 44-character Base64 string,
        // ending in one '=' pad.
        byte[] key = new byte[32];
        using var rng = System.Security.Cryptography.RandomNumberGenerator.Create();
        rng.GetBytes(key);
        return Convert.ToBase64String(key);

    }
}
