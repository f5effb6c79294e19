/*
 * Encrypts text with AES under a base64 key and returns base64 ciphertext, and decrypts it back;
 * both methods build the cipher the same way from the decoded key and the fixed _iv, so text
 * round-trips only under the same key.
 */
namespace CYNOTIA.Cmn.Extensions;

public static class StringExtensions
{
    private const string _iv = "vPR9znB3WBBkMH9L";

    public static string EncryptToBase64(this string plaintext, string key)
    {
        using var aes = System.Security.Cryptography.Aes.Create();
        // The decoded key must be 16, 24 or 32 bytes, or this setter throws.
        aes.Key = Convert.FromBase64String(key);
        aes.IV = System.Text.Encoding.ASCII.GetBytes(_iv); // Hardcoded IV - 16 bytes

        using var encryptor = aes.CreateEncryptor();
        using var ms = new System.IO.MemoryStream();
        using var cs = new System.Security.Cryptography.CryptoStream(ms,
            encryptor, System.Security.Cryptography.CryptoStreamMode.Write);
        // Disposing the writer flushes the final padded block into ms before ToArray reads it.
        using (var sw = new System.IO.StreamWriter(cs))
        {
            sw.Write(plaintext);
        }
        return Convert.ToBase64String(ms.ToArray());
    }

    public static string DecryptFromBase64(this string ciphertext, string key)
    {
        using var aes = System.Security.Cryptography.Aes.Create();
        aes.Key = Convert.FromBase64String(key);
        aes.IV = System.Text.Encoding.ASCII.GetBytes(_iv); // Hardcoded IV - 16 bytes

        using var decryptor = aes.CreateDecryptor();
        using var ms = new System.IO.MemoryStream(Convert.FromBase64String(ciphertext));
        using var cs = new System.Security.Cryptography.CryptoStream(ms,
            decryptor, System.Security.Cryptography.CryptoStreamMode.Read);
        using var sr = new System.IO.StreamReader(cs);
        return sr.ReadToEnd();
    }
}
