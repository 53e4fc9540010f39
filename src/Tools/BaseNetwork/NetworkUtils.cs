/*
 * Hashes a password by appending a fixed salt string, taking the SHA-256 of its UTF-8 bytes and
 * returning the first 16 bytes as 32 lowercase hex characters.
 */
using System.Linq;
using System.Security.Cryptography;
using System.Text;

public class NetworkUtils
{
    public static string CreateHash(string password)
    {
        var hasher = new SHA256Managed();
        var sb = new StringBuilder();
        var bytes = hasher.ComputeHash(Encoding.UTF8.GetBytes(password + "<PASSWORD_SALT_PLACEHOLDER>"));
        foreach (var b in bytes.Take(16))
        {
            sb.Append(b.ToString("x2")); // "x2" means hexadecimal
        }
        return sb.ToString();
    }
}
