/*
 * Routes a license key to one of two checks based on its text. Keys starting with the signed
 * prefix and a dot go to the optional SignedLicenseService. Every other non-blank key is tested
 * against the HMAC secrets of the configured legacy products. The legacy product list is
 * materialized once at construction, and each result records which kind of key was checked.
 */
using CydaRio.Core.Legacy;
using CydaRio.Core.Signed;

namespace CydaRio.Core.Licensing;

public sealed class UnifiedLicenseVerifier
{
    private readonly IReadOnlyList<LegacyProductDefinition> _legacyProducts;
    private readonly SignedLicenseService? _signedLicenseService;

    public UnifiedLicenseVerifier(
        IEnumerable<LegacyProductDefinition> legacyProducts,
        SignedLicenseService? signedLicenseService = null)
    {
        // ToList enumerates the sequence once, so a lazy query is not re-run on every Verify call.
        _legacyProducts = legacyProducts.ToList();
        _signedLicenseService = signedLicenseService;
    }

    public LicenseVerificationResult Verify(
        string licenseKey,
        string machineId,
        string? legacyProductId = null)
    {
        if (string.IsNullOrWhiteSpace(licenseKey))
        {
            return LicenseVerificationResult.Invalid(LicenseKind.Unknown, "License key is empty.");
        }

        string normalizedKey = licenseKey.Trim();

        // The prefix test is ordinal and case-sensitive, so a key starting with 'klv2.' takes the
        // legacy path and fails there.
        if (normalizedKey.StartsWith(SignedLicenseConstants.Prefix + ".", StringComparison.Ordinal))
        {
            if (_signedLicenseService is null)
            {
                return LicenseVerificationResult.Invalid(
                    LicenseKind.SignedV2,
                    "Signed v2 verification is not configured on this server.");
            }

            // machineId is passed unnormalized because VerifyKey normalizes and checks it itself.
            return _signedLicenseService.VerifyKey(normalizedKey, machineId);
        }

        return VerifyLegacy(normalizedKey, machineId, legacyProductId);
    }

    private LicenseVerificationResult VerifyLegacy(
        string licenseKey,
        string machineId,
        string? legacyProductId)
    {
        // Rejects a malformed ID with a Legacy-kind result before any product is tried.
        if (!LegacyLicenseCrypto.TryNormalizeMachineId(machineId, out string normalizedMachineId))
        {
            return LicenseVerificationResult.Invalid(LicenseKind.Legacy, "Machine ID must be 16 hex characters.");
        }

        // With no product ID, every configured product is tried. With one, only products whose Id
        // matches it ignoring case are tried. An unknown ID leaves no candidates and ends in the
        // invalid result below.
        IEnumerable<LegacyProductDefinition> candidates =
            string.IsNullOrWhiteSpace(legacyProductId)
                ? _legacyProducts
                : _legacyProducts.Where(p =>
                    string.Equals(p.Id, legacyProductId, StringComparison.OrdinalIgnoreCase));

        var matched = new List<LegacyProductDefinition>();
        // Every candidate is checked instead of stopping at the first match, so all products that
        // share a secret are found.
        foreach (LegacyProductDefinition product in candidates)
        {
            if (LegacyLicenseCrypto.TryValidateKey(
                    licenseKey,
                    machineId,
                    product.AppSecret,
                    out _))
            {
                matched.Add(product);
            }
        }

        if (matched.Count == 0)
        {
            return LicenseVerificationResult.Invalid(
                LicenseKind.Legacy,
                "Invalid legacy key for the given Machine ID.");
        }

        // The combined result is returned only when no product ID was given. For example, products
        // A and B with the same secret give display name 'A, B' and a null product ID. When an ID
        // was given and several products share it, the code falls through to the first match.
        if (matched.Count > 1 && string.IsNullOrWhiteSpace(legacyProductId))
        {
            return LicenseVerificationResult.Valid(
                LicenseKind.Legacy,
                productId: null,
                productDisplayName: string.Join(", ", matched.Select(p => p.DisplayName)),
                licenseType: "legacy",
                expiryDate: null,
                issuedAt: null,
                message: "Valid legacy key (matches multiple configured products with the same secret).");
        }

        // matched keeps configuration order, so the earliest configured match is reported.
        LegacyProductDefinition selected = matched[0];
        return LicenseVerificationResult.Valid(
            LicenseKind.Legacy,
            selected.Id,
            selected.DisplayName,
            "legacy",
            null,
            null,
            $"Valid legacy key for {selected.DisplayName}.");
    }
}
