// In common/ rather than stubs/Libraries: this maker namespace works on the product's CommonDbContext
// (Mddso.Common.Data.Contexts), and stubs/Libraries cannot reference common/ without a cycle.
using System.Security.Cryptography;
using System.Text;

namespace jalridex.mdss.database.common;

/// <summary>
/// AES-CBC with PKCS7 padding. A ciphertext is Base64 of a 16-byte IV (derived from key and text) followed by the
/// encrypted UTF-8 bytes.
/// </summary>
public sealed class ManagedAes : IManagedAes
{
    private const int IvLength = 16;
    private readonly byte[] key;

    public ManagedAes(byte[] key)
    {
        if (key.Length is not (16 or 24 or 32))
        {
            throw new InvalidOperationException("The database encryption key must be 16, 24 or 32 bytes long.");
        }

        this.key = key;
    }

    /// <summary>
    /// Decodes a stored key: Base64 of 16, 24 or 32 bytes (the installer writes 32).
    /// </summary>
    public static byte[] ParseKey(string storedKey)
    {
        try
        {
            var bytes = Convert.FromBase64String(storedKey.Trim());
            if (bytes.Length is 16 or 24 or 32)
            {
                return bytes;
            }
        }
        catch (FormatException)
        {
        }

        throw new InvalidOperationException("The stored database encryption key is not Base64 of 16, 24 or 32 bytes.");
    }

    /// <summary>
    /// Deterministic: the IV is derived from the key and the text, so the same text always encrypts to the
    /// same value. Callers rely on that to look stored secrets up by their encrypted form (API keys, tokens).
    /// </summary>
    public string EncryptUtf8ToBase64(string plainText)
    {
        using var aes = Aes.Create();
        aes.Key = key;
        var plainBytes = Encoding.UTF8.GetBytes(plainText);
        aes.IV = HMACSHA256.HashData(key, plainBytes).AsSpan(0, IvLength).ToArray();
        var cipher = aes.EncryptCbc(plainBytes, aes.IV, PaddingMode.PKCS7);

        var result = new byte[IvLength + cipher.Length];
        aes.IV.CopyTo(result, 0);
        cipher.CopyTo(result, IvLength);
        return Convert.ToBase64String(result);
    }

    /// <summary>
    /// Throws <see cref="FormatException"/> for text that is not Base64 and
    /// <see cref="CryptographicException"/> for data not encrypted with this key.
    /// </summary>
    public string DecryptUtf8FromBase64(string cipherText)
    {
        var data = Convert.FromBase64String(cipherText);
        if (data.Length < IvLength + 16)
        {
            throw new CryptographicException("The encrypted value is too short.");
        }

        using var aes = Aes.Create();
        aes.Key = key;
        var plain = aes.DecryptCbc(data.AsSpan(IvLength), data.AsSpan(0, IvLength), PaddingMode.PKCS7);
        return Encoding.UTF8.GetString(plain);
    }
}
