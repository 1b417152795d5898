using System.Security.Cryptography;

namespace Jalridex.Mddso.Api.Helpers.Authentication;

internal class HmacAuthHelper : IHmacAuthHelper
{
    public bool VerifyBodySignature(string secretKey, byte[] bodyContent, string signatureHeader, ILogger logger)
    {
        // The prefix is optional and matched case-insensitively, so "SHA256=ab..." and "ab..." are
        // both accepted.
        if (signatureHeader.StartsWith("sha256=", StringComparison.OrdinalIgnoreCase))
        {
            signatureHeader = signatureHeader["sha256=".Length..];
        }

        // Convert received signature from hex to byte array
        byte[] receivedSignature;
        try
        {
            // A non-hex character does not always throw here, since GetHexVal maps any character
            // to some number.
            receivedSignature = ConvertHexStringToBytes(signatureHeader);
        }
        catch
        {
            logger.LogError("Failed to parse provided signature as hex: {SignatureHeader}", signatureHeader);
            return false;
        }

        // Calculate the HMAC hash of the body content using the secret key
        byte[] hashBytes;
        // The key bytes are one byte per character of secretKey, not UTF-8.
        using (var hmac = new HMACSHA256(ConvertStringToBytes(secretKey)))
        {
            hashBytes = hmac.ComputeHash(bodyContent);
        }

        logger.LogDebug("Calculated Signature (Hex): {Calculated}",
            BitConverter.ToString(hashBytes).Replace("-", " "));
        logger.LogDebug("Received Signature (Hex): {Received}",
            BitConverter.ToString(receivedSignature).Replace("-", " "));

        // Check that the lengths match
        if (receivedSignature.Length != hashBytes.Length)
        {
            logger.LogError("Signature length mismatch: Calculated={CalculatedLength}, Received={ReceivedLength}",
                hashBytes.Length, receivedSignature.Length);
            return false;
        }

        // Comparison
        if (!CryptographicOperations.FixedTimeEquals(hashBytes, receivedSignature))
        {
            logger.LogError("Signature mismatch detected.");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Converts a string into a byte array, one byte per character.
    /// </summary>
    private static byte[] ConvertStringToBytes(string str)
    {
        byte[] bytes = new byte[str.Length];
        for (int i = 0; i < str.Length; i++)
        {
            bytes[i] = (byte)str[i];
        }

        return bytes;
    }

    /// <summary>
    /// Convert a hex string (like "AABB1234...") to a byte array.
    /// </summary>
    private static byte[] ConvertHexStringToBytes(string hex)
    {
        // Each byte is 2 hex characters
        var bytes = new byte[hex.Length / 2];
        // An odd-length string drops its last character, because the length is halved with integer
        // division.
        for (int i = 0; i < bytes.Length; i++)
        {
            // Parse two hex chars at a time
            int high = GetHexVal(hex[i * 2]) << 4;
            int low = GetHexVal(hex[i * 2 + 1]);
            // For example, "7b" gives 7 << 4 + 11 = 123.
            bytes[i] = (byte)(high + low);
        }

        return bytes;
    }

    private static int GetHexVal(char hex)
    {
        int val = (int)hex;
        // Digits subtract '0' ('7' gives 7), upper case subtracts 55 ('B' gives 11), and lower
        // case subtracts 87 ('b' gives 11).
        return val - (val < ':' ? '0' : (val < 'a' ? 'A' - 10 : 'a' - 10));
    }
}
