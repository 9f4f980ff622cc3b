/*
 * Tests the library's LegacyLicenseCrypto key generator and validator. A key is derived from a
 * machine id and a product secret. Validation trims and case-folds the machine id and the key, and
 * returns false with an error message for a mismatch, a malformed machine id or an empty key.
 */
using CydaRio.Core.Legacy;

namespace RentApartment.Tests.CydaRio;

public sealed class LegacyLicenseCryptoTests
{
    private const string MachineId = "0123456789ABCDEF";
    private const string Secret = "library-test-secret";

    [Fact]
    public void GeneratedKey_ValidatesAcrossCaseAndSpaces()
    {
        var key = LegacyLicenseCrypto.GenerateKey(MachineId.ToLowerInvariant(), Secret);

        // Keys are four dash-separated groups of four upper-case hex digits, and the same key
        // comes from an upper- or lower-case machine id.
        Assert.Matches("^[0-9A-F]{4}(-[0-9A-F]{4}){3}$", key);
        Assert.Equal(key, LegacyLicenseCrypto.GenerateKey(MachineId, Secret));
        Assert.True(LegacyLicenseCrypto.TryValidateKey($"  {key.ToLowerInvariant()} ", $" {MachineId.ToLowerInvariant()}", Secret, out var error));
        Assert.Null(error);
    }

    [Fact]
    public void OtherSecretOrMachine_IsRefused()
    {
        var key = LegacyLicenseCrypto.GenerateKey(MachineId, Secret);

        Assert.False(LegacyLicenseCrypto.TryValidateKey(key, MachineId, "other-secret", out var secretError));
        Assert.False(LegacyLicenseCrypto.TryValidateKey(key, "FEDCBA9876543210", Secret, out _));
        // Removing the dashes makes the key fail, so the grouped format is required.
        Assert.False(LegacyLicenseCrypto.TryValidateKey(key.Replace("-", ""), MachineId, Secret, out _));
        Assert.Equal("Key does not match Machine ID for this product secret.", secretError);
    }

    [Theory]
    [InlineData("0123456789ABCDE")]
    [InlineData("0123456789ABCDEG")]
    [InlineData("0123-4567-89AB-CDEF")]
    public void MachineIdOtherThan16Hex_IsRefused(string machineId)
    {
        Assert.False(LegacyLicenseCrypto.TryValidateKey("1A2B-3C4D-5E6F-7A8B", machineId, Secret, out var error));
        Assert.Equal("Machine ID must be 16 hex characters.", error);
        Assert.Throws<ArgumentException>(() => LegacyLicenseCrypto.NormalizeMachineId(machineId));
    }

    [Fact]
    public void NormalizeMachineId_TrimsAndUpperCases()
    {
        Assert.Equal(MachineId, LegacyLicenseCrypto.NormalizeMachineId(" 0123456789abcdef "));
        Assert.False(LegacyLicenseCrypto.TryValidateKey(" ", MachineId, Secret, out var error));
        Assert.Equal("License key is empty.", error);
    }
}
