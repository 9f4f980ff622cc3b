/*
 * Derives machine-bound license keys and signed trial start records using HMAC-SHA256 keyed by the
 * application secret. GenerateKey makes a key from the normalized machine id, and ValidateKey
 * regenerates that key and compares it with the one supplied. BuildTrialStoredValue writes
 * "date|signature", and TryGetTrialDaysRemaining splits that value, re-signs the date to check it
 * and then counts the days left.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace RentApartment.Core.Licensing;

public static class LegacyLicenseCrypto
{
    public static string GenerateKey(string machineId, string appSecret)
    {
        // Upper-casing and trimming make "abc " and "ABC" yield the same key, and ValidateKey
        // depends on this too.
        machineId = machineId.ToUpperInvariant().Trim();
        using var h = new HMACSHA256(Encoding.UTF8.GetBytes(appSecret));
        var hash = h.ComputeHash(Encoding.UTF8.GetBytes(machineId));
        // The first 8 hash bytes become 16 upper-case hex characters, which are split into four
        // groups, e.g. "1A2B3C4D5E6F7A8B" becomes "1A2B-3C4D-5E6F-7A8B".
        var raw = string.Concat(hash.Take(8).Select(b => b.ToString("X2")));
        return $"{raw[..4]}-{raw.Substring(4, 4)}-{raw.Substring(8, 4)}-{raw.Substring(12, 4)}";
    }

    public static bool ValidateKey(string licenseKey, string machineId, string appSecret)
    {
        if (string.IsNullOrWhiteSpace(licenseKey)) return false;
        var expected = GenerateKey(machineId, appSecret);
        // Trimming and upper-casing the input lets keys typed in lower case or with padding still
        // match.
        return string.Equals(licenseKey.Trim().ToUpperInvariant(), expected.ToUpperInvariant(), StringComparison.Ordinal);
    }

    public static string SignTrialDate(string dateStr, string machineId, string appSecret)
    {
        // Mixing the normalized machine id into the HMAC key means a stored trial value copied to
        // another machine fails the signature check.
        var secret = appSecret + machineId.ToUpperInvariant().Trim();
        using var hMac = new HMACSHA256(Encoding.UTF8.GetBytes(secret));
        var hash = hMac.ComputeHash(Encoding.UTF8.GetBytes(dateStr));
        return string.Concat(hash.Take(8).Select(b => b.ToString("X2")));
    }

    public static bool TryGetTrialDaysRemaining(
        string? trialStored,
        string machineId,
        string appSecret,
        int trialDays,
        out int daysLeft)
    {
        daysLeft = 0;
        // -1 marks a missing, malformed, tampered or unparseable record, which is distinct from an
        // expired but valid one.
        if (string.IsNullOrWhiteSpace(trialStored)) { daysLeft = -1; return false; }

        // Because the last '|' is used, the signature is only the text after the final separator.
        var sep = trialStored.LastIndexOf('|');
        if (sep < 0) { daysLeft = -1; return false; }

        var trialDate = trialStored[..sep];
        var signature = trialStored[(sep + 1)..];
        var expectedSig = SignTrialDate(trialDate, machineId, appSecret);

        if (!string.Equals(signature, expectedSig, StringComparison.Ordinal))
        { daysLeft = -1; return false; }

        if (!DateTime.TryParseExact(trialDate, "yyyy-MM-dd", CultureInfo.InvariantCulture,
                DateTimeStyles.None, out var startDate))
        { daysLeft = -1; return false; }

        // For example, a start 10 days ago with trialDays 14 gives daysLeft 4 and returns true,
        // while day 14 gives 0 and returns false.
        var used = (DateTime.Today - startDate).Days;
        daysLeft = trialDays - used;
        return daysLeft > 0;
    }

    public static string BuildTrialStoredValue(string machineId, string appSecret)
    {
        // Invariant, so a Thai (Buddhist-era) culture stores the same Gregorian date that
        // TryGetTrialDaysRemaining parses.
        var today = DateTime.Today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        var sig = SignTrialDate(today, machineId, appSecret);
        return today + "|" + sig;
    }
}
