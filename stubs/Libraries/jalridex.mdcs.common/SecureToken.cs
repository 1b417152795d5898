// Stand-in for the maker's common library (jalridex.mdcs.common): secure random tokens.
using System.Security.Cryptography;

namespace jalridex.mdcs.common;

/// <summary>
/// Makes unguessable tokens (API keys, password-reset tokens) from a cryptographic random source.
/// </summary>
public static class SecureToken
{
    private const string Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789-_";

    /// <summary>
    /// A token of <paramref name="length"/> URL-safe characters (6 random bits each).
    /// </summary>
    public static string GenerateSecureToken(int length)
    {
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(length);
        return RandomNumberGenerator.GetString(Alphabet, length);
    }
}
