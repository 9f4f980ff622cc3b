/*
 * Models the data signed inside a v2 key and converts it to and from a fixed text form. That form
 * is six key=value fields joined by '|' in the order v, pid, mid, typ, exp, iat. The string from
 * ToCanonicalString is exactly what gets signed, so its bytes must not change. Parsing accepts the
 * fields in any order and either fills a new payload or returns false with a message.
 */
namespace CydaRio.Core.Signed;

public sealed class SignedLicensePayload
{
    public int Version { get; init; } = SignedLicenseConstants.Version;
    public required string ProductId { get; init; }
    public required string MachineId { get; init; }
    public required string LicenseType { get; init; }
    public string? ExpiryDate { get; init; }
    public required string IssuedAt { get; init; }

    public string ToCanonicalString()
    {
        // Values are not escaped. A perpetual key produces 'exp=' with nothing after it, and a
        // value containing '|' would give more than six segments and fail to parse.
        return string.Join('|',
            $"v={Version}",
            $"pid={ProductId}",
            $"mid={MachineId}",
            $"typ={LicenseType}",
            $"exp={ExpiryDate ?? string.Empty}",
            $"iat={IssuedAt}");
    }

    public static bool TryParseCanonical(string canonical, out SignedLicensePayload? payload, out string? error)
    {
        payload = null;
        error = null;

        if (string.IsNullOrWhiteSpace(canonical))
        {
            error = "Payload is empty.";
            return false;
        }

        string[] parts = canonical.Split('|');
        // Exactly six segments are required, so an extra '|' anywhere fails here.
        if (parts.Length != 6)
        {
            error = "Invalid payload field count.";
            return false;
        }

        var fields = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (string part in parts)
        {
            // Splits at the first '=', and any later '=' characters stay in the value. A result of
            // 0 or less rejects segments with no '=' or with an empty name.
            int separator = part.IndexOf('=');
            if (separator <= 0)
            {
                error = "Invalid payload segment.";
                return false;
            }

            // A repeated name overwrites the earlier value. With only six segments, a duplicate
            // always leaves one required field missing, which fails at its lookup below.
            fields[part[..separator]] = part[(separator + 1)..];
        }

        if (!fields.TryGetValue("v", out string? versionText) ||
            !int.TryParse(versionText, out int version))
        {
            error = "Invalid version.";
            return false;
        }

        if (!fields.TryGetValue("pid", out string? productId) || string.IsNullOrWhiteSpace(productId))
        {
            error = "Missing product id.";
            return false;
        }

        // Only the length is checked here, not the hex content. The value is upper-cased below and
        // compared to the caller's normalized ID in VerifyKey.
        if (!fields.TryGetValue("mid", out string? machineId) || machineId.Length != 16)
        {
            error = "Invalid machine id.";
            return false;
        }

        if (!fields.TryGetValue("typ", out string? licenseType) || string.IsNullOrWhiteSpace(licenseType))
        {
            error = "Missing license type.";
            return false;
        }

        // exp must be present but may be empty. An empty value becomes null below, which marks a
        // key with no expiry.
        if (!fields.TryGetValue("exp", out string? expiryDate))
        {
            error = "Missing expiry field.";
            return false;
        }

        if (!fields.TryGetValue("iat", out string? issuedAt) || string.IsNullOrWhiteSpace(issuedAt))
        {
            error = "Missing issued-at field.";
            return false;
        }

        payload = new SignedLicensePayload
        {
            Version = version,
            ProductId = productId,
            MachineId = machineId.ToUpperInvariant(),
            LicenseType = licenseType,
            ExpiryDate = string.IsNullOrEmpty(expiryDate) ? null : expiryDate,
            IssuedAt = issuedAt
        };
        return true;
    }
}
