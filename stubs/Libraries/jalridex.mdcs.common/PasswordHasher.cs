// Stand-in for the maker's shared common library (jalridex.mdcs.common): password hashing. The gateway
// verifies sign-in passwords with VerifyHash; user management (the stand-in services) stores passwords
// hashed with Hash, so both sides agree on one scheme. Minimal version written by the stand-in helper;
// the owner of this namespace may replace it.
using System.Security.Cryptography;
using System.Text;

namespace jalridex.mdcs.common;

/// <summary>
/// Salted password hashes (PBKDF2 with HMAC-SHA256), kept as Base64 text with the salt and the
/// algorithm's name beside them.
/// </summary>
public static class PasswordHasher
{
    /// <summary>
    /// Name stored with hashes made by <see cref="Hash"/>.
    /// </summary>
    public const string DefaultAlgorithm = "PBKDF2-SHA256-100000";

    private const int SaltSize = 16;
    private const int HashSize = 32;

    /// <summary>
    /// A new random salt (Base64).
    /// </summary>
    public static string GenerateSalt() => Convert.ToBase64String(RandomNumberGenerator.GetBytes(SaltSize));

    /// <summary>
    /// Hashes the password with the salt (Base64) by the named algorithm; the result is Base64.
    /// </summary>
    /// <exception cref="NotSupportedException">The algorithm is unknown.</exception>
    public static string Hash(string password, string salt, string algorithm = DefaultAlgorithm)
    {
        var iterations = algorithm switch
        {
            DefaultAlgorithm => 100_000,
            _ => throw new NotSupportedException($"Unknown password hash algorithm '{algorithm}'.")
        };
        var hash = Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(password), Convert.FromBase64String(salt),
            iterations, HashAlgorithmName.SHA256, HashSize);
        return Convert.ToBase64String(hash);
    }

    /// <summary>
    /// True when the password hashes to <paramref name="hash"/>. A missing hash or salt, an unknown
    /// algorithm or malformed Base64 never matches; a missing algorithm name means the default one.
    /// </summary>
    public static bool VerifyHash(string? password, string? hash, string? salt, string? algorithm)
    {
        if (password is null || string.IsNullOrEmpty(hash) || string.IsNullOrEmpty(salt))
        {
            return false;
        }

        try
        {
            var expected = Convert.FromBase64String(hash);
            var actual = Convert.FromBase64String(Hash(password, salt, string.IsNullOrEmpty(algorithm) ? DefaultAlgorithm : algorithm));
            return CryptographicOperations.FixedTimeEquals(expected, actual);
        }
        catch (Exception e) when (e is FormatException or NotSupportedException)
        {
            return false;
        }
    }
}
