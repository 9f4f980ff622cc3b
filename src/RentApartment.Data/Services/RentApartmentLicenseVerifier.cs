/*
 * Builds a verifier once per instance and forwards each Verify call to it. A key is checked either
 * against a public key or against a legacy product definition. The public key is optional: when no
 * PEM text or readable file is configured, only the legacy path is set up.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;
using CydaRio.Core.Legacy;
using CydaRio.Core.Licensing;
using CydaRio.Core.Signed;
using RentApartment.Core.Options;

namespace RentApartment.Data.Services;

/// <summary>
/// ตัวตรวจใบอนุญาต — ใช้ไลบรารี CydaRio (รหัสลงนามด้วยคีย์สาธารณะ และ/หรือรหัสแบบเดิมของ RentApartment)
/// </summary>
public sealed class RentApartmentLicenseVerifier
{
    private readonly UnifiedLicenseVerifier _verifier;

    public RentApartmentLicenseVerifier(IOptions<LicenseOptions> options, IHostEnvironment environment)
    {
        var opts = options.Value;
        SignedLicenseService? signedService = null;
        var pem = LoadPublicKeyPem(opts, environment);
        if (!string.IsNullOrWhiteSpace(pem))
        {
            signedService = SignedLicenseService.FromPublicKey(pem);
        }

        // Exactly one legacy definition is always registered, carrying the display name and
        // application secret from options.
        var legacy = new[]
        {
            new LegacyProductDefinition
            {
                Id = "RentApartment",
                DisplayName = opts.ProductDisplayName,
                AppSecret = opts.AppSecret
            }
        };

        _verifier = new UnifiedLicenseVerifier(legacy, signedService);
    }

    public LicenseVerificationResult Verify(string? licenseKey, string? machineId)
    {
        return _verifier.Verify(licenseKey, machineId);
    }

    private static string? LoadPublicKeyPem(LicenseOptions options, IHostEnvironment environment)
    {
        // Inline PEM text in options takes precedence over a key file path.
        if (!string.IsNullOrWhiteSpace(options.SignedPublicKeyPem))
        {
            return options.SignedPublicKeyPem;
        }

        if (string.IsNullOrWhiteSpace(options.SignedPublicKeyPath))
        {
            return null;
        }

        var path = options.SignedPublicKeyPath;
        // Relative paths resolve against the host content root, so keys/pub.pem with root /app
        // becomes /app/keys/pub.pem. A missing file returns null rather than throwing, which
        // leaves signed-key checks disabled.
        if (!Path.IsPathRooted(path))
        {
            path = Path.GetFullPath(Path.Combine(environment.ContentRootPath, path));
        }

        if (!File.Exists(path))
        {
            return null;
        }

        return File.ReadAllText(path);
    }
}
