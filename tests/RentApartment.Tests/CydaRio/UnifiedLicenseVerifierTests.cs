/*
 * Checks how UnifiedLicenseVerifier routes a key: a key from SignedLicenseService goes to the RSA
 * signed check, and other keys are tried against the legacy product list. The result carries kind,
 * product, display name and message. Each test builds its own verifier from the shared Products
 * array. The signed case also needs a SignedLicenseService built from the issuer's exported public
 * key, because the verifier only holds the public half.
 */
using System.Security.Cryptography;
using CydaRio.Core.Legacy;
using CydaRio.Core.Licensing;
using CydaRio.Core.Signed;

namespace RentApartment.Tests.CydaRio;

public sealed class UnifiedLicenseVerifierTests
{
    /// <summary>
    /// Sixteen hex characters, the form the verifier accepts; the "bad" value below fails that
    /// format check before any key work.
    /// </summary>
    private const string MachineId = "0123456789ABCDEF";

    /// <summary>
    /// Alpha and beta share one secret, so a key made from it matches both of them, while gamma's
    /// own secret resolves to gamma alone.
    /// </summary>
    private static readonly LegacyProductDefinition[] Products =
    [
        new() { Id = "alpha", DisplayName = "Alpha", AppSecret = "shared" },
        new() { Id = "beta", DisplayName = "Beta", AppSecret = "shared" },
        new() { Id = "gamma", DisplayName = "Gamma", AppSecret = "own" },
    ];

    [Fact]
    public void SignedKeys_GoToTheSignedCheck()
    {
        var issuer = new SignedLicenseService(RSA.Create(2048).ExportRSAPrivateKeyPem());
        var key = issuer.GenerateKey(MachineId);

        var verified = new UnifiedLicenseVerifier(Products, SignedLicenseService.FromPublicKey(issuer.ExportPublicKeyPem())).Verify(key, MachineId);
        // With no signed service passed in, the key is still recognised as signed v2 and refused
        // with a configuration message. It is not retried as a legacy key.
        var unconfigured = new UnifiedLicenseVerifier(Products).Verify(key, MachineId);

        Assert.True(verified.IsValid);
        Assert.Equal((LicenseKind.SignedV2, "RentApartment"), (verified.Kind, verified.ProductId));
        Assert.False(unconfigured.IsValid);
        Assert.Equal((LicenseKind.SignedV2, "Signed v2 verification is not configured on this server."), (unconfigured.Kind, unconfigured.Message));
    }

    [Fact]
    public void OtherKeys_GoToTheLegacyProducts()
    {
        var verifier = new UnifiedLicenseVerifier(Products);
        var key = LegacyLicenseCrypto.GenerateKey(MachineId, "own");

        var result = verifier.Verify(key, MachineId);

        Assert.True(result.IsValid);
        Assert.Equal((LicenseKind.Legacy, "gamma", "Gamma", "legacy"), (result.Kind, result.ProductId, result.ProductDisplayName, result.LicenseType));
        Assert.False(verifier.Verify(key, MachineId, "alpha").IsValid);
        // A lowercase "klv2." key reaches the legacy check and gets the legacy refusal message.
        Assert.Equal("Invalid legacy key for the given Machine ID.", verifier.Verify("klv2.x.y", MachineId).Message);
        Assert.Equal("Machine ID must be 16 hex characters.", verifier.Verify(key, "bad").Message);
        Assert.Equal(LicenseKind.Unknown, verifier.Verify(" ", MachineId).Kind);
    }

    [Fact]
    public void ProductsSharingASecret_AreBothNamed_UnlessOneIsAskedFor()
    {
        var verifier = new UnifiedLicenseVerifier(Products);
        var key = LegacyLicenseCrypto.GenerateKey(MachineId, "shared");

        var both = verifier.Verify(key, MachineId);
        // "BETA" in upper case still selects beta, so the requested product id is matched without
        // regard to case.
        var beta = verifier.Verify(key, MachineId, "BETA");

        Assert.True(both.IsValid);
        // When two products match, ProductId stays null and the display names are joined with ", "
        // in array order.
        Assert.Null(both.ProductId);
        Assert.Equal("Alpha, Beta", both.ProductDisplayName);
        Assert.Equal(("beta", "Beta"), (beta.ProductId, beta.ProductDisplayName));
    }
}
