// In common/ beside ManagedAes, its implementation (see ManagedAes.cs for why).
namespace jalridex.mdss.database.common;

/// <summary>Encrypts and decrypts text with the database encryption key.</summary>
public interface IManagedAes
{
    string EncryptUtf8ToBase64(string plainText);

    string DecryptUtf8FromBase64(string cipherText);
}
