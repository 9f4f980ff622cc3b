/*
 * Issues and checks v2 license keys of the form KLV2.payload.signature. The payload is the
 * canonical text from SignedLicensePayload in Base64Url, and the signature is RSA PKCS#1 v1.5 over
 * the SHA-256 hash of its UTF-8 bytes. The public constructor loads a private signing key plus a
 * verification key, taken from a separate public PEM or derived from the private key.
 * FromPublicKey builds a verify-only instance with no signing key, so key generation throws there.
 * VerifyKey checks format, encoding, signature, fields, version, machine ID and expiry in that
 * order and returns the first failure.
 */
using System.Security.Cryptography;
using System.Text;
using CydaRio.Core.Common;
using CydaRio.Core.Legacy;

namespace CydaRio.Core.Signed;

public sealed class SignedLicenseService
{
    /// <summary>
    /// Null only in instances built by FromPublicKey. Both signing methods check it before doing
    /// anything else.
    /// </summary>
    private readonly RSA? _signingKey;
    private readonly RSA _verificationKey;

    public SignedLicenseService(string privateKeyPem, string? publicKeyPem = null)
    {
        if (string.IsNullOrWhiteSpace(privateKeyPem))
        {
            throw new ArgumentException("Private key PEM is required.", nameof(privateKeyPem));
        }

        _signingKey = RSA.Create();
        _signingKey.ImportFromPem(privateKeyPem.AsSpan());

        _verificationKey = RSA.Create();
        // A supplied public key is used as given and is not compared with the private key. If the
        // two differ, keys this instance signs will fail its own VerifyKey.
        if (!string.IsNullOrWhiteSpace(publicKeyPem))
        {
            _verificationKey.ImportFromPem(publicKeyPem.AsSpan());
        }
        else
        {
            // Round-trips the public half of the private key through PEM text, so the verification
            // key holds only public parameters.
            _verificationKey.ImportFromPem(ExportPublicKeyPem(_signingKey).AsSpan());
        }
    }

    public static SignedLicenseService FromPublicKey(string publicKeyPem)
    {
        if (string.IsNullOrWhiteSpace(publicKeyPem))
        {
            throw new ArgumentException("Public key PEM is required.", nameof(publicKeyPem));
        }

        // Uses the private constructor, which leaves _signingKey null.
        return new SignedLicenseService(publicKeyPem, verifyOnly: true);
    }

    private SignedLicenseService(string publicKeyPem, bool verifyOnly)
    {
        // Throws unless verifyOnly is true, and the only caller passes true.
        _ = verifyOnly
            ? 0
            : throw new InvalidOperationException("Use public constructor overload.");

        _verificationKey = RSA.Create();
        _verificationKey.ImportFromPem(publicKeyPem.AsSpan());
    }

    public static string ExportPublicKeyPem(RSA key)
    {
        // Writes SubjectPublicKeyInfo DER as Base64 wrapped at 76 characters between PUBLIC KEY
        // armor lines, a form ImportFromPem reads back.
        byte[] spki = key.ExportSubjectPublicKeyInfo();
        var builder = new StringBuilder();
        builder.AppendLine("-----BEGIN PUBLIC KEY-----");
        builder.AppendLine(Convert.ToBase64String(spki, Base64FormattingOptions.InsertLineBreaks));
        builder.AppendLine("-----END PUBLIC KEY-----");
        return builder.ToString();
    }

    /// <summary>
    /// Returns the verification key, which is the supplied public key whenever one was given.
    /// </summary>
    public string ExportPublicKeyPem()
    {
        return ExportPublicKeyPem(_verificationKey);
    }

    public string GenerateKey(
        string machineId,
        string licenseType = SignedLicenseConstants.LicenseTypePerpetual,
        DateTime? issuedAtUtc = null,
        DateTime? expiryDate = null)
    {
        if (_signingKey is null)
        {
            throw new InvalidOperationException("Cannot generate keys with a verify-only service.");
        }

        // Any type other than annual, matched ignoring case, becomes perpetual and loses its
        // expiry, so 'trial' with a date becomes perpetual with no exp. An annual type keeps the
        // caller's casing in the payload.
        bool isAnnual = string.Equals(
            licenseType,
            SignedLicenseConstants.LicenseTypeAnnual,
            StringComparison.OrdinalIgnoreCase);

        if (isAnnual && expiryDate is null)
        {
            throw new ArgumentException("Annual license requires an expiry date.", nameof(expiryDate));
        }

        if (!isAnnual)
        {
            licenseType = SignedLicenseConstants.LicenseTypePerpetual;
            expiryDate = null;
        }

        // Throws ArgumentException unless the ID is 16 hex digits, and stores the ID upper-cased.
        machineId = LegacyLicenseCrypto.NormalizeMachineId(machineId);

        // Only the date part is kept. The DateTime Kind is not converted, so the calendar date of
        // the value as passed is used. Both dates are written as invariant yyyy-MM-dd.
        DateTime issuedAt = (issuedAtUtc ?? DateTime.UtcNow).Date;
        var payload = new SignedLicensePayload
        {
            ProductId = SignedLicenseConstants.ProductId,
            MachineId = machineId,
            LicenseType = licenseType,
            ExpiryDate = expiryDate?.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture),
            IssuedAt = issuedAt.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture)
        };

        return FormatLicenseKey(payload);
    }

    /// <summary>
    /// Signs the UTF-8 bytes of the canonical string and embeds that same string, so the verifier
    /// signs-checks identical bytes after decoding. A payload passed in directly skips the type,
    /// expiry and machine ID rules that GenerateKey applies.
    /// </summary>
    public string FormatLicenseKey(SignedLicensePayload payload)
    {
        if (_signingKey is null)
        {
            throw new InvalidOperationException("Cannot generate keys with a verify-only service.");
        }

        string canonical = payload.ToCanonicalString();
        byte[] payloadBytes = Encoding.UTF8.GetBytes(canonical);
        byte[] signature = _signingKey.SignData(
            payloadBytes,
            HashAlgorithmName.SHA256,
            RSASignaturePadding.Pkcs1);

        // The Base64Url alphabet has no '.', so splitting on dots in VerifyKey gives exactly three
        // parts.
        return string.Join(
            '.',
            SignedLicenseConstants.Prefix,
            Base64Url.EncodeUtf8(canonical),
            Base64Url.Encode(signature));
    }

    /// <summary>
    /// The signature is verified before the payload text is parsed, so field checks only ever run
    /// on signed content.
    /// </summary>
    public LicenseVerificationResult VerifyKey(string licenseKey, string machineId)
    {
        if (!LegacyLicenseCrypto.TryNormalizeMachineId(machineId, out string normalizedMachineId))
        {
            return LicenseVerificationResult.Invalid(LicenseKind.SignedV2, "Machine ID must be 16 hex characters.");
        }

        if (string.IsNullOrWhiteSpace(licenseKey))
        {
            return LicenseVerificationResult.Invalid(LicenseKind.SignedV2, "License key is empty.");
        }

        // RemoveEmptyEntries skips empty pieces from '..' or a trailing dot instead of counting
        // them. TrimEntries drops whitespace around each part.
        string[] parts = licenseKey.Trim().Split(
            '.',
            StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

        if (parts.Length != 3 ||
            !string.Equals(parts[0], SignedLicenseConstants.Prefix, StringComparison.Ordinal))
        {
            return LicenseVerificationResult.Invalid(
                LicenseKind.SignedV2,
                $"Invalid v2 key format. Expected {SignedLicenseConstants.Prefix}.<payload>.<signature>.");
        }

        string canonical;
        byte[] signature;
        // Malformed Base64 raises FormatException, which becomes an invalid result. Bytes that are
        // not valid UTF-8 do not throw here, because the default decoder substitutes replacement
        // characters.
        try
        {
            canonical = Base64Url.DecodeUtf8(parts[1]);
            signature = Base64Url.Decode(parts[2]);
        }
        catch (FormatException)
        {
            return LicenseVerificationResult.Invalid(
                LicenseKind.SignedV2,
                "Invalid Base64URL encoding in key.");
        }

        byte[] payloadBytes = Encoding.UTF8.GetBytes(canonical);
        bool signatureValid = _verificationKey.VerifyData(
            payloadBytes,
            signature,
            HashAlgorithmName.SHA256,
            RSASignaturePadding.Pkcs1);

        if (!signatureValid)
        {
            return LicenseVerificationResult.Invalid(LicenseKind.SignedV2, "Signature verification failed.");
        }

        if (!SignedLicensePayload.TryParseCanonical(canonical, out SignedLicensePayload? payload, out string? parseError) ||
            payload is null)
        {
            return LicenseVerificationResult.Invalid(
                LicenseKind.SignedV2,
                parseError ?? "Unable to parse signed payload.");
        }

        // The version lives inside the signed text, so this rejects keys that were genuinely
        // signed with a different version number.
        if (payload.Version != SignedLicenseConstants.Version)
        {
            return LicenseVerificationResult.Invalid(
                LicenseKind.SignedV2,
                $"Unsupported license version {payload.Version}.");
        }

        // Compares the signed ID, upper-cased during parsing, with the caller's trimmed and
        // upper-cased ID.
        if (!string.Equals(payload.MachineId, normalizedMachineId, StringComparison.OrdinalIgnoreCase))
        {
            return LicenseVerificationResult.Invalid(LicenseKind.SignedV2, "Machine ID does not match this key.");
        }

        // A missing or empty exp means no expiry and skips these checks, whatever the typ field
        // says.
        if (!string.IsNullOrEmpty(payload.ExpiryDate))
        {
            if (!DateTime.TryParseExact(
                    payload.ExpiryDate,
                    "yyyy-MM-dd",
                    System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.None,
                    out DateTime expiry))
            {
                return LicenseVerificationResult.Invalid(LicenseKind.SignedV2, "Invalid expiry date in key.");
            }

            // The expiry day itself still passes. A key expiring on day D fails only once the UTC
            // date reaches D+1.
            if (DateTime.UtcNow.Date > expiry.Date)
            {
                return LicenseVerificationResult.Invalid(
                    LicenseKind.SignedV2,
                    $"License expired on {payload.ExpiryDate}.");
            }
        }

        // The signed pid is reported as both product ID and display name. It is not compared with
        // SignedLicenseConstants.ProductId here.
        return LicenseVerificationResult.Valid(
            LicenseKind.SignedV2,
            payload.ProductId,
            payload.ProductId,
            payload.LicenseType,
            payload.ExpiryDate,
            payload.IssuedAt,
            string.IsNullOrEmpty(payload.ExpiryDate)
                ? "Valid perpetual RentApartment license (v2)."
                : $"Valid RentApartment license (v2) until {payload.ExpiryDate}.");
    }
}
