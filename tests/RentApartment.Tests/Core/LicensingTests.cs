/*
 * Tests the licence status shown to the user and the signed trial start value. LicenseStatusInfo
 * decides from the status and days left whether writes are allowed and which banner to show.
 * LegacyLicenseCrypto stores a trial start date signed for a machine id and secret, and reports
 * the days remaining from it.
 */
using System.Globalization;
using RentApartment.Core.Licensing;

namespace RentApartment.Tests.Core;

public sealed class LicenseStatusInfoTests
{
    [Theory]
    [InlineData(LicenseStatus.Licensed, 0, true, "")]
    [InlineData(LicenseStatus.Trial, 5, true, "โหมดทดลอง — เหลือ 5 วัน (หลังหมดจะดูอย่างเดียว)")]
    [InlineData(LicenseStatus.Trial, 0, true, "")]
    [InlineData(LicenseStatus.Expired, 0, false, "หมดระยะทดลองใช้งาน — ดูข้อมูลได้อย่างเดียว กรุณาลงทะเบียน")]
    public void AllowsWriteAndBanner_ByStatus(LicenseStatus status, int daysLeft, bool allowsWrite, string banner)
    {
        var info = new LicenseStatusInfo { Status = status, DaysLeft = daysLeft };

        Assert.Equal(allowsWrite, info.AllowsWrite);
        Assert.Equal(banner, info.GetBannerMessage());
    }
}

/// <summary>
/// The trial value only; no test here builds a licence key for the product's check.
/// </summary>
public sealed class LegacyLicenseCryptoTrialTests
{
    private const string MachineId = "0123456789ABCDEF";
    private const string Secret = "trial-test-secret";

    /// <summary>
    /// Builds the stored form by hand, the date, a bar and the signature of that date, so that a
    /// start date in the past can be tested.
    /// </summary>
    private static string StoredValue(int daysAgo)
    {
        var date = DateTime.Today.AddDays(-daysAgo).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        return date + "|" + LegacyLicenseCrypto.SignTrialDate(date, MachineId, Secret);
    }

    [Fact]
    public void BuiltToday_GivesTheTrialLength()
    {
        var stored = LegacyLicenseCrypto.BuildTrialStoredValue(MachineId, Secret);

        // The machine id is passed in lower case and still matches, so the id is not compared by
        // case.
        Assert.True(LegacyLicenseCrypto.TryGetTrialDaysRemaining(stored, MachineId.ToLowerInvariant(), Secret, 15, out var daysLeft));
        Assert.Equal(15, daysLeft);
    }

    [Fact]
    public void BuiltUnderThaiCulture_StillGivesTheTrialLength()
    {
        var culture = CultureInfo.CurrentCulture;
        // th-TH uses a different default calendar, so this checks that the stored date does not
        // depend on the current culture.
        CultureInfo.CurrentCulture = new CultureInfo("th-TH");
        try
        {
            var stored = LegacyLicenseCrypto.BuildTrialStoredValue(MachineId, Secret);

            Assert.True(LegacyLicenseCrypto.TryGetTrialDaysRemaining(stored, MachineId, Secret, 15, out var daysLeft));
            Assert.Equal(15, daysLeft);
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Theory]
    [InlineData(3, true, 12)]
    [InlineData(15, false, 0)]
    [InlineData(20, false, -5)]
    public void DaysRemaining_CountDownFromTheStoredStart(int daysAgo, bool running, int expected)
    {
        Assert.Equal(running, LegacyLicenseCrypto.TryGetTrialDaysRemaining(StoredValue(daysAgo), MachineId, Secret, 15, out var daysLeft));
        Assert.Equal(expected, daysLeft);
    }

    [Fact]
    public void TamperedMalformedOrOtherMachine_GivesMinusOne()
    {
        var stored = StoredValue(0);
        // Puts yesterday's date in front of today's signature, so the signature no longer matches
        // the date.
        var olderDate = StoredValue(1)[..10] + stored[10..];

        foreach (var (value, machine) in new[] { (olderDate, MachineId), (stored, "FEDCBA9876543210"), ("2026-01-01", MachineId), ((string?)null, MachineId) })
        {
            Assert.False(LegacyLicenseCrypto.TryGetTrialDaysRemaining(value, machine, Secret, 15, out var daysLeft));
            Assert.Equal(-1, daysLeft);
        }
    }
}
