/*
 * Covers the static rule classes for daily bookings, meter readings, guests and permissions using
 * plain inputs and no database. Each test class targets one rule class. The permission cases check
 * single roles as well as role lists.
 */
using RentApartment.Core.Constants;
using RentApartment.Core.Entities;
using RentApartment.Core.Enums;
using RentApartment.Core.Rules;
using RentApartment.Core.Security;

namespace RentApartment.Tests.Core;

public sealed class DailyBookingRulesTests
{
    [Fact]
    public void DateRangeAndNights()
    {
        // The stay starts on 28 February of a leap year, so the count up to 1 March must include
        // the 29th, which gives two nights.
        var checkIn = new DateOnly(2024, 2, 28);

        Assert.True(DailyBookingRules.IsValidDateRange(checkIn, checkIn.AddDays(1)));
        Assert.False(DailyBookingRules.IsValidDateRange(checkIn, checkIn));
        Assert.Equal(2, DailyBookingRules.CountNights(checkIn, new DateOnly(2024, 3, 1)));
        // A check-out date before check-in gives zero nights, not a negative count.
        Assert.Equal(0, DailyBookingRules.CountNights(checkIn, checkIn.AddDays(-3)));
    }
}

public sealed class MeterReadingRulesTests
{
    /// <summary>
    /// Each row is water previous, water current, electric previous, electric current; only the
    /// last row has no negative and no current reading below its previous one.
    /// </summary>
    [Theory]
    [InlineData(-1, 5, 0, 5, false)]
    [InlineData(10, 9, 0, 5, false)]
    [InlineData(10, 10, 50, 49, false)]
    [InlineData(10, 10, 50, 50, true)]
    public void IsValidReadings_NoNegatives_CurrentNotBelowPrevious(int waterPrev, int waterCur, int elecPrev, int elecCur, bool valid)
    {
        Assert.Equal(valid, MeterReadingRules.IsValidReadings(waterPrev, waterCur, elecPrev, elecCur));
    }

    [Fact]
    public void PeriodUsageChargeAndPreviousMonth()
    {
        Assert.True(MeterReadingRules.IsValidPeriod(2100, 12));
        Assert.False(MeterReadingRules.IsValidPeriod(1999, 12));
        Assert.Equal(12.5m, MeterReadingRules.CalculateUsage(100m, 112.5m));
        // 3.333 units at a rate of 3 is 9.999, which comes back as 10.00, so the charge is rounded
        // to two decimals.
        Assert.Equal(10.00m, MeterReadingRules.CalculateCharge(3.333m, 3m));
        // January wraps back to December of the year before.
        Assert.Equal((2023, 12), MeterReadingRules.GetPreviousMonth(2024, 1));
        Assert.Equal((2024, 2), MeterReadingRules.GetPreviousMonth(2024, 3));
    }
}

public sealed class GuestRulesTests
{
    [Fact]
    public void DisplayNameAndPhone_FollowTheGuestType()
    {
        // For a company the display name is the trimmed CompanyName and a blank phone becomes
        // null; for an individual FullName is used and CompanyName is ignored.
        var company = new Guest { GuestType = GuestType.Company, FullName = "ผู้ติดต่อ", CompanyName = " บริษัท ก จำกัด ", Phone = "  " };
        var person = new Guest { GuestType = GuestType.Individual, FullName = " สมชาย ", CompanyName = "บริษัท", Phone = " 081 " };

        Assert.Equal("บริษัท ก จำกัด", GuestRules.GetDisplayName(company));
        Assert.Equal("สมชาย", GuestRules.GetDisplayName(person));
        // A guest with no name gives an empty string, not null.
        Assert.Equal(string.Empty, GuestRules.GetDisplayName(new Guest { GuestType = GuestType.Individual }));
        Assert.Null(GuestRules.GetPrimaryPhone(company));
        Assert.Equal("081", GuestRules.GetPrimaryPhone(person));
    }

    [Theory]
    [InlineData("  สมชาย \t  ใจดี ", "สมชาย ใจดี")]
    [InlineData("   ", "-")]
    [InlineData(null, "-")]
    public void FormatNameForBill_FoldsWhiteSpace_DashWhenBlank(string? name, string expected)
    {
        Assert.Equal(expected, GuestRules.FormatNameForBill(name));
    }
}

public sealed class PermissionRulesTests
{
    [Theory]
    [InlineData(AppRoles.Admin, AppPermission.ManageUsers, true)]
    [InlineData(AppRoles.Owner, AppPermission.ManageSystemSettings, true)]
    [InlineData(AppRoles.Manager, AppPermission.ManageSettings, true)]
    [InlineData(AppRoles.Manager, AppPermission.ViewAuditLogs, true)]
    [InlineData(AppRoles.Manager, AppPermission.DeleteOrCancel, true)]
    [InlineData(AppRoles.Manager, AppPermission.ManageUsers, false)]
    [InlineData(AppRoles.Manager, AppPermission.ManageSystemSettings, false)]
    [InlineData(AppRoles.Employee, AppPermission.DeleteOrCancel, false)]
    [InlineData("Guest", AppPermission.ViewAuditLogs, false)]
    public void HasPermission_ByRole(string role, AppPermission permission, bool expected)
    {
        Assert.Equal(expected, PermissionRules.HasPermission([role], permission));
    }

    [Fact]
    public void HasPermission_AnyRoleThatHoldsItIsEnough()
    {
        // ManageUsers comes from Owner alone, so a list mixing Employee and Owner passes, while an
        // empty role list always fails.
        Assert.True(PermissionRules.HasPermission([AppRoles.Employee, AppRoles.Owner], AppPermission.ManageUsers));
        Assert.False(PermissionRules.HasPermission([], AppPermission.ManageSettings));
    }
}
