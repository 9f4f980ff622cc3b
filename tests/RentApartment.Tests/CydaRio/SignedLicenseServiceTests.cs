/*
 * Tests SignedLicenseService, which issues and checks KLV2 keys made of a prefix, a Base64URL
 * payload and an RSA signature joined by dots. One issuer, built from a fresh 2048-bit private
 * key, serves every test. A service built from its exported public key can only verify. VerifyKey
 * returns validity, kind, licence type, expiry and a message explaining any refusal.
 */
using System.Security.Cryptography;
using System.Text;
using CydaRio.Core.Signed;

namespace RentApartment.Tests.CydaRio;

public sealed class SignedLicenseServiceTests
{
    private const string MachineId = "0123456789ABCDEF";
    /// <summary>
    /// The field is static, so the key pair is generated once and every test signs and verifies
    /// with the same issuer.
    /// </summary>
    private static readonly SignedLicenseService Issuer = new(RSA.Create(2048).ExportRSAPrivateKeyPem());

    /// <summary>
    /// Base64URL without padding: standard Base64 with '=' removed and '+' and '/' replaced by '-'
    /// and '_', so a hand-made payload can be spliced into a key.
    /// </summary>
    private static string Encode(string text) =>
        Convert.ToBase64String(Encoding.UTF8.GetBytes(text)).TrimEnd('=').Replace('+', '-').Replace('/', '_');

    /// <summary>
    /// Builds a payload field by field, so FormatLicenseKey can sign any version or expiry directly
    /// instead of going through GenerateKey.
    /// </summary>
    private static SignedLicensePayload Payload(int version = SignedLicenseConstants.Version, string? expiry = null) => new()
    {
        Version = version,
        ProductId = SignedLicenseConstants.ProductId,
        MachineId = MachineId,
        LicenseType = SignedLicenseConstants.LicenseTypeAnnual,
        ExpiryDate = expiry,
        IssuedAt = "2026-01-01",
    };

    [Fact]
    public void IssuedKeys_VerifyOnSameMachine_PerpetualAndAnnual()
    {
        var perpetual = Issuer.GenerateKey(MachineId.ToLowerInvariant());
        var expiry = DateTime.UtcNow.AddDays(30);
        // The second argument sets the licence type, and the expiry is reported back as
        // yyyy-MM-dd.
        var annual = Issuer.GenerateKey(MachineId, "Annual", expiryDate: expiry);

        var perpetualResult = Issuer.VerifyKey(perpetual, MachineId);
        var annualResult = Issuer.VerifyKey(" " + annual + " ", MachineId);

        Assert.StartsWith("KLV2.", perpetual);
        Assert.True(perpetualResult.IsValid, perpetualResult.Message);
        Assert.Equal((LicenseKind.SignedV2, "perpetual", null), (perpetualResult.Kind, perpetualResult.LicenseType, perpetualResult.ExpiryDate));
        Assert.True(annualResult.IsValid, annualResult.Message);
        Assert.Equal(("Annual", expiry.ToString("yyyy-MM-dd")), (annualResult.LicenseType, annualResult.ExpiryDate));
        // An annual key requested without an expiry date throws ArgumentException.
        Assert.Throws<ArgumentException>(() => Issuer.GenerateKey(MachineId, SignedLicenseConstants.LicenseTypeAnnual));
    }

    [Fact]
    public void VerifyOnlyService_FromExportedPublicKey_VerifiesButCannotIssue()
    {
        var verifier = SignedLicenseService.FromPublicKey(Issuer.ExportPublicKeyPem());

        Assert.True(verifier.VerifyKey(Issuer.GenerateKey(MachineId), MachineId).IsValid);
        // The public-key service holds no private key, so both signing paths throw
        // InvalidOperationException.
        Assert.Throws<InvalidOperationException>(() => verifier.GenerateKey(MachineId));
        Assert.Throws<InvalidOperationException>(() => verifier.FormatLicenseKey(Payload()));
        Assert.Contains("BEGIN PUBLIC KEY", verifier.ExportPublicKeyPem());
    }

    [Fact]
    public void ChangedPayloadOrSignature_IsRefused()
    {
        var parts = Issuer.GenerateKey(MachineId).Split('.');
        // Re-encodes the canonical payload with another machine id but keeps the original
        // signature, so the signature no longer matches.
        var otherPayload = Encode(Payload().ToCanonicalString().Replace(MachineId, "FEDCBA9876543210"));
        var signature = parts[2].ToCharArray();
        // Swaps one signature character between A and B, so it changes whichever it was.
        signature[10] = signature[10] == 'A' ? 'B' : 'A';

        // This is checked against the machine id the forged payload claims, so only the signature
        // check can refuse it.
        var payloadResult = Issuer.VerifyKey($"KLV2.{otherPayload}.{parts[2]}", "FEDCBA9876543210");
        var signatureResult = Issuer.VerifyKey($"KLV2.{parts[1]}.{new string(signature)}", MachineId);

        Assert.Equal("Signature verification failed.", payloadResult.Message);
        Assert.Equal("Signature verification failed.", signatureResult.Message);
        Assert.False(payloadResult.IsValid || signatureResult.IsValid);
    }

    [Fact]
    public void MachineAndExpiry_AreChecked()
    {
        var yesterday = DateTime.UtcNow.AddDays(-1).ToString("yyyy-MM-dd");
        var today = DateTime.UtcNow.ToString("yyyy-MM-dd");

        Assert.Equal("Machine ID does not match this key.", Issuer.VerifyKey(Issuer.GenerateKey(MachineId), "FEDCBA9876543210").Message);
        Assert.Equal("Machine ID must be 16 hex characters.", Issuer.VerifyKey(Issuer.GenerateKey(MachineId), "not-a-machine").Message);
        Assert.Equal($"License expired on {yesterday}.", Issuer.VerifyKey(Issuer.FormatLicenseKey(Payload(expiry: yesterday)), MachineId).Message);
        // An expiry equal to today's UTC date is still valid; only an earlier date is expired.
        Assert.True(Issuer.VerifyKey(Issuer.FormatLicenseKey(Payload(expiry: today)), MachineId).IsValid);
    }

    [Theory]
    [InlineData("KLV2.onlytwo", "Invalid v2 key format. Expected KLV2.<payload>.<signature>.")]
    [InlineData("KLV3.a.b", "Invalid v2 key format. Expected KLV2.<payload>.<signature>.")]
    [InlineData("KLV2.abcde.abcd", "Invalid Base64URL encoding in key.")]
    [InlineData("KLV2.ab*d.abcd", "Invalid Base64URL encoding in key.")]
    [InlineData("  ", "License key is empty.")]
    public void MalformedKeys_AreRefusedWithTheirMessage(string key, string message)
    {
        var result = Issuer.VerifyKey(key, MachineId);

        Assert.False(result.IsValid);
        Assert.Equal(message, result.Message);
    }

    [Fact]
    public void SignedButUnsupportedPayloads_AreRefused()
    {
        var wrongVersion = Issuer.FormatLicenseKey(Payload(version: 3));
        var extraField = Issuer.FormatLicenseKey(new SignedLicensePayload
        {
            ProductId = "Rent|Apartment", MachineId = MachineId, LicenseType = "perpetual", IssuedAt = "2026-01-01",
        });

        Assert.Equal("Unsupported license version 3.", Issuer.VerifyKey(wrongVersion, MachineId).Message);
        Assert.Equal("Invalid payload field count.", Issuer.VerifyKey(extraField, MachineId).Message);
    }
}
