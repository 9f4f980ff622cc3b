/*
 * Converts bytes and UTF-8 text to and from the URL-safe Base64 alphabet without padding. Encode
 * rewrites the standard Base64 output, and Decode reverses the character swap and restores the
 * padding before calling the standard decoder.
 */
using System.Text;

namespace CydaRio.Core.Common;

internal static class Base64Url
{
    public static string Encode(ReadOnlySpan<byte> data)
    {
        string base64 = Convert.ToBase64String(data);
        return base64
            .TrimEnd('=')
            .Replace('+', '-')
            .Replace('/', '_');
    }

    public static byte[] Decode(string encoded)
    {
        string normalized = encoded.Replace('-', '+').Replace('_', '/');
        // A remainder of 2 needs two '=' and a remainder of 3 needs one, so a 6-character input
        // becomes 8 characters. A remainder of 1 gets no padding, so FromBase64String throws
        // FormatException.
        int paddingLength = normalized.Length % 4;
        if (paddingLength == 2)
        {
            normalized += "==";
        }
        else if (paddingLength == 3)
        {
            normalized += "=";
        }

        return Convert.FromBase64String(normalized);
    }

    public static string EncodeUtf8(string text)
    {
        return Encode(Encoding.UTF8.GetBytes(text));
    }

    public static string DecodeUtf8(string encoded)
    {
        return Encoding.UTF8.GetString(Decode(encoded));
    }
}
