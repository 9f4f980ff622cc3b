/*
 * Derives and checks legacy license keys bound to a machine ID. The ID is trimmed, upper-cased and
 * required to be 16 hex digits. HMAC-SHA256 keyed with the product secret is then taken over it,
 * and the first 8 bytes become a 16-digit hex key grouped as XXXX-XXXX-XXXX-XXXX. Validation
 * regenerates the expected key and compares it to the trimmed input ignoring case, so no issued
 * keys need to be stored.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace CydaRio.Core.Legacy;

public static partial class LegacyLicenseCrypto
{
    private static readonly Regex MachineIdPattern = MachineIdRegex();

    public const string DefaultAppSecret = "YOUR_APP_SECRET";

    /// <summary>
    /// A bad ID throws ArgumentException through NormalizeMachineId. Only 64 of the 256 hash bits
    /// are used, and each byte gives two upper-case hex digits, so raw is always 16 characters
    /// long.
    /// </summary>
    public static string GenerateKey(string machineId, string appSecret = DefaultAppSecret)
    {
        machineId = NormalizeMachineId(machineId);

        using var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(appSecret));
        byte[] hash = hmac.ComputeHash(Encoding.UTF8.GetBytes(machineId));

        var builder = new StringBuilder(16);
        for (int i = 0; i < 8; i++)
        {
            builder.Append(hash[i].ToString("X2"));
        }

        string raw = builder.ToString();
        // Slices raw into four groups of 4 characters, so 0123456789ABCDEF becomes
        // 0123-4567-89AB-CDEF.
        return $"{raw[..4]}-{raw.Substring(4, 4)}-{raw.Substring(8, 4)}-{raw.Substring(12, 4)}";
    }

    /// <summary>
    /// The ID format is checked before GenerateKey is called, so a bad ID returns false with a
    /// message instead of throwing.
    /// </summary>
    public static bool TryValidateKey(string licenseKey, string machineId, string appSecret, out string? error)
    {
        error = null;

        if (string.IsNullOrWhiteSpace(licenseKey))
        {
            error = "License key is empty.";
            return false;
        }

        if (!TryNormalizeMachineId(machineId, out _))
        {
            error = "Machine ID must be 16 hex characters.";
            return false;
        }

        string expected = GenerateKey(machineId, appSecret);
        // Both sides are upper-cased, so a key typed in lower-case hex still matches. Dashes are
        // compared as they are, so a key typed without them fails.
        bool isValid = string.Equals(
            licenseKey.Trim().ToUpperInvariant(),
            expected.ToUpperInvariant(),
            StringComparison.Ordinal);

        if (!isValid)
        {
            error = "Key does not match Machine ID for this product secret.";
        }

        return isValid;
    }

    public static string NormalizeMachineId(string machineId)
    {
        if (!TryNormalizeMachineId(machineId, out string normalized))
        {
            throw new ArgumentException(
                "Machine ID must be exactly 16 hexadecimal characters.",
                nameof(machineId));
        }

        return normalized;
    }

    /// <summary>
    /// Trim is called directly, so a null machineId throws NullReferenceException. The normalized
    /// value is set even when the check fails.
    /// </summary>
    public static bool TryNormalizeMachineId(string machineId, out string normalized)
    {
        normalized = machineId.Trim().ToUpperInvariant();
        return normalized.Length == 16 && MachineIdPattern.IsMatch(normalized);
    }

    [GeneratedRegex("^[0-9A-F]{16}$", RegexOptions.CultureInvariant)]
    private static partial Regex MachineIdRegex();
}

/// <summary>
/// Describes one configured legacy product. UnifiedLicenseVerifier uses AppSecret as the HMAC key
/// and matches Id ignoring case.
/// </summary>
public sealed class LegacyProductDefinition
{
    public required string Id { get; init; }
    public required string DisplayName { get; init; }
    public required string AppSecret { get; init; }
}
