/*
 * Exercises ILicenseService trial and activation over the settings row. The first status read
 * starts a 15-day trial. A trial start backdated past TrialDays makes every service refuse writes
 * with one shared read-only message while reads keep working. Blank keys, wrong legacy keys,
 * signed keys with no configured public key and signed keys from another RSA key pair are all
 * refused. The trial start is stored as a date plus a signature bound to this machine's id and the
 * app secret, which is why ExpireTrialAsync has to sign the backdated date itself.
 */
using System.Security.Cryptography;
using CydaRio.Core.Signed;
using Microsoft.EntityFrameworkCore;
using RentApartment.Core.Entities;
using RentApartment.Core.Licensing;
using RentApartment.Data.Services;
using RentApartment.Tests.Support;

namespace RentApartment.Tests;

/// <summary>
/// Only refusals of activation are tested here; no test makes a key that passes the product's
/// check.
/// </summary>
public sealed class LicenseServiceTests : DatabaseTest
{
    /// <summary>
    /// Writes a start date TrialDays + 1 days ago as "yyyy-MM-dd|signature". The signature is made
    /// from that date, this machine's id and the app secret. The write goes through Db, so it
    /// relies on the settings entity returned by GetAsync being tracked by that context.
    /// </summary>
    private async Task ExpireTrialAsync()
    {
        var machineId = await Get<ILicenseService>().GetMachineIdAsync();
        var started = DateTime.Today.AddDays(-(LicenseOptions.TrialDays + 1)).ToString("yyyy-MM-dd");
        var settings = await Get<ISystemSettingsService>().GetAsync();
        settings.TrialStartStored = started + "|" + LegacyLicenseCrypto.SignTrialDate(started, machineId, LicenseOptions.AppSecret);
        await Db.SaveChangesAsync();
    }

    [Fact]
    public async Task LicenceJob_FirstReadStartsTrial()
    {
        var license = Get<ILicenseService>();
        Assert.False(await license.IsTrialStartedAsync());

        var status = await license.GetStatusAsync();

        // The first GetStatusAsync starts the trial itself: 15 days left and writes allowed on the
        // first day.
        Assert.Equal((LicenseStatus.Trial, 15, true), (status.Status, status.DaysLeft, status.AllowsWrite));
        Assert.True(await license.IsTrialStartedAsync());
        Assert.False(await license.IsLicensedAsync());
        // StartTrialAsync after that read is refused because the trial already began.
        Assert.Equal((false, "เริ่มทดลองใช้งานไปแล้ว"), await license.StartTrialAsync());
        Assert.Matches("^[0-9A-F]{16}$", await license.GetMachineIdAsync());
        // The service's machine id is the same value that MachineIdProvider gives on its own.
        Assert.Equal(await license.GetMachineIdAsync(), await new MachineIdProvider().GetMachineIdAsync());
        // All these calls together leave exactly one settings row.
        Assert.Equal(1, await Db.SystemSettings.CountAsync());
    }

    [Fact]
    public async Task StartTrial_StartsOnce()
    {
        var license = Get<ILicenseService>();

        Assert.True((await license.StartTrialAsync()).Success);
        Assert.Equal(LicenseStatus.Trial, (await license.GetStatusAsync()).Status);
        Assert.False((await license.StartTrialAsync()).Success);
    }

    [Fact]
    public async Task ExpiredTrial_BlocksEveryWrite_ReadsStillWork()
    {
        var property = await SeedPropertyAsync();
        var room = await AddRoomAsync(property.Id, "101");
        await ExpireTrialAsync();
        // Every write refused below returns this same message.
        const string readOnly = "หมดระยะทดลองใช้งาน — ดูข้อมูลได้อย่างเดียว กรุณาลงทะเบียนที่ เมนู ลงทะเบียน";

        var status = await Get<ILicenseService>().GetStatusAsync();

        Assert.Equal((LicenseStatus.Expired, false), (status.Status, status.AllowsWrite));
        Assert.Equal((false, readOnly), await Get<IRoomService>().CreateAsync(new Room { PropertyId = property.Id, RoomNumber = "102" }));
        Assert.Equal((false, readOnly), await Get<IRoomService>().DeleteAsync(room.Id));
        // Property utility rates, room create and delete, and guest create all give the same
        // refusal, across three services.
        Assert.Equal((false, readOnly), await Get<IPropertyService>().UpdateUtilityRatesAsync(property.Id, 1m, 1m));
        Assert.Equal((false, readOnly), await Get<IGuestService>().CreateAsync(new Guest { FullName = "ก" }));
        // Reads still answer: only the seeded room exists, because the refused create added
        // nothing.
        Assert.Single(await Get<IRoomService>().GetAllAsync());
        // An expired trial cannot be restarted, since a start date is already stored.
        Assert.Equal((false, "เริ่มทดลองใช้งานไปแล้ว"), await Get<ILicenseService>().StartTrialAsync());
    }

    [Fact]
    public async Task Activate_RefusesBlankWrongLegacyAndUnconfiguredSignedKeys()
    {
        var license = Get<ILicenseService>();

        Assert.Equal((false, "กรุณากรอก License Key"), await license.ActivateKeyAsync("  "));
        // A grouped hex key in legacy form is checked against this machine and refused.
        Assert.Equal((false, "License Key ไม่ถูกต้องสำหรับเครื่องนี้"), await license.ActivateKeyAsync("1A2B-3C4D-5E6F-7A8B"));
        // The "KLV2." prefix sends the key to the signed check, which is refused when no public
        // key is configured.
        Assert.Equal((false, "ระบบยังไม่ได้ตั้งค่า public key สำหรับ KLV2 — ติดต่อผู้ดูแล"), await license.ActivateKeyAsync("KLV2.abc.def"));
        Assert.False(await license.IsLicensedAsync());
    }

    [Fact]
    public async Task Activate_RefusesSignedKeyFromAnotherSigner()
    {
        // The configured public key's private half is never kept, so nothing here can pass.
        LicenseOptions.SignedPublicKeyPem = SignedLicenseService.ExportPublicKeyPem(RSA.Create(2048));
        // A separate RSA key pair, whose keys do not match the configured public key.
        var otherSigner = new SignedLicenseService(RSA.Create(2048).ExportRSAPrivateKeyPem());
        var license = Get<ILicenseService>();

        var key = otherSigner.GenerateKey(await license.GetMachineIdAsync());

        // The signature-failure message, not the unconfigured one, shows that the public key
        // assigned above is the one used.
        Assert.Equal((false, "ลายเซ็น License ไม่ถูกต้อง"), await license.ActivateKeyAsync(key));
        // A refused activation leaves the trial in place.
        Assert.Equal(LicenseStatus.Trial, (await license.GetStatusAsync()).Status);
    }
}
