/*
 * Tests the property service and the system settings service on a fresh database, each kept as a
 * single row that EnsureDefaultAsync creates once and later updates change in place. The property
 * tests check that profile text is trimmed and blank optional fields become null, and that a blank
 * name, a negative rate, an unknown id or an Employee caller is refused. The settings tests check
 * that the print flags reach the bill print settings and that a retention outside 1 to 3650 days
 * is refused without changing the stored value.
 */
using Microsoft.EntityFrameworkCore;
using RentApartment.Core.Constants;
using RentApartment.Data.Services;
using RentApartment.Tests.Support;

namespace RentApartment.Tests;

public sealed class PropertyServiceTests : DatabaseTest
{
    [Fact]
    public async Task PropertyJob_SeedOnce_UpdateProfileAndRates()
    {
        var properties = Get<IPropertyService>();

        var seeded = await properties.EnsureDefaultAsync();
        // A second call returns the same row, and the count that follows confirms that no second
        // row was made.
        Assert.Equal(seeded.Id, (await properties.EnsureDefaultAsync()).Id);
        Assert.Equal(1, await Db.Properties.CountAsync());
        // The seeded name is the one set in PropertySeed in DatabaseTest.
        Assert.Equal("อพาร์ตทดสอบ", (await properties.GetDefaultAsync())!.Name);

        // Padded values are stored trimmed, while the whitespace-only phone and the empty email
        // are stored as null, as the tuple below shows.
        Assert.True((await properties.UpdateProfileAsync(seeded.Id, "  บ้านสุข  ", " 1 ถนนหลัก ", "  ", null, "", " ขอบคุณ ")).Success);
        Assert.True((await properties.UpdateUtilityRatesAsync(seeded.Id, 18m, 7.5m)).Success);

        var updated = (await properties.GetDefaultAsync())!;
        Assert.Equal(("บ้านสุข", "1 ถนนหลัก", null, null, "ขอบคุณ"), (updated.Name, updated.Address, updated.Phone, updated.Email, updated.BillFooterNote));
        Assert.Equal((18m, 7.5m), (updated.WaterUnitRate, updated.ElectricUnitRate));
    }

    [Fact]
    public async Task Updates_RefuseBlankNameNegativeRateAndUnknownProperty()
    {
        var properties = Get<IPropertyService>();
        var property = await properties.EnsureDefaultAsync();

        Assert.Equal((false, "กรุณาระบุชื่ออพาร์ต/บริษัท"), await properties.UpdateProfileAsync(property.Id, " ", null, null, null, null, null));
        Assert.Equal((false, "อัตราค่าน้ำ/ไฟต้องไม่ติดลบ"), await properties.UpdateUtilityRatesAsync(property.Id, 18m, -1m));
        // Id + 1 names no row because a fresh database holds just the one property.
        Assert.Equal((false, "ไม่พบข้อมูลอพาร์ต"), await properties.UpdateUtilityRatesAsync(property.Id + 1, 18m, 8m));
        // Replaces the default Admin caller with an Employee, who is refused the rate change.
        SignIn(AppRoles.Employee);
        Assert.Equal((false, "ไม่มีสิทธิ์ดำเนินการนี้"), await properties.UpdateUtilityRatesAsync(property.Id, 18m, 8m));
    }
}

public sealed class SystemSettingsServiceTests : DatabaseTest
{
    [Fact]
    public async Task SettingsJob_DefaultsThenUpdateShowsInPrintSettings()
    {
        var settings = Get<ISystemSettingsService>();

        // On a new database this creates the settings row with a retention of 90 days and the
        // individual customer tax id hidden on bills.
        var defaults = await settings.EnsureDefaultAsync();
        Assert.Equal(defaults.Id, (await settings.GetAsync()).Id);
        Assert.Equal(90, defaults.AuditLogRetentionDays);
        Assert.False((await settings.GetBillPrintSettingsAsync()).ShowIndividualCustomerTaxIdOnBill);

        // The four flags come in the order the tuple below reads them back: daily print time,
        // monthly print time, individual tax id, company tax id, followed by the retention days.
        Assert.True((await settings.UpdateAsync(false, true, true, false, 30)).Success);

        var print = await settings.GetBillPrintSettingsAsync();
        Assert.Equal((false, true, true, false), (print.ShowPrintTimeOnDailyBill, print.ShowPrintTimeOnMonthlyBill, print.ShowIndividualCustomerTaxIdOnBill, print.ShowCompanyCustomerTaxIdOnBill));
        Assert.Equal(30, (await settings.GetAsync()).AuditLogRetentionDays);
        Assert.Equal(1, await Db.SystemSettings.CountAsync());
    }

    [Theory]
    [InlineData(0)]
    [InlineData(3651)]
    public async Task Update_RefusesRetentionOutside1To3650Days(int days)
    {
        var settings = Get<ISystemSettingsService>();

        // 0 and 3651 lie just outside the allowed 1 to 3650, and the stored retention must stay at
        // its default of 90.
        Assert.Equal((false, "ระยะเก็บ log ต้องอยู่ระหว่าง 1–3650 วัน"), await settings.UpdateAsync(true, true, true, true, days));
        Assert.Equal(90, (await settings.GetAsync()).AuditLogRetentionDays);
    }
}
