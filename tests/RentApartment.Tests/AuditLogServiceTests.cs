/*
 * Checks the audit log end to end on a DatabaseTest fixture. Entries written by services and by
 * direct logging must come back through each GetLogsAsync filter, Employee and signed-out callers
 * must see nothing, and PurgeExpiredAsync must drop only entries older than the configured
 * retention.
 */
using Microsoft.EntityFrameworkCore;
using RentApartment.Core.Constants;
using RentApartment.Core.Enums;
using RentApartment.Core.Models;
using RentApartment.Data.Services;
using RentApartment.Tests.Support;

namespace RentApartment.Tests;

public sealed class AuditLogServiceTests : DatabaseTest
{
    [Fact]
    public async Task AuditJob_ServicesWriteEntries_ViewedWithFilters()
    {
        var property = await SeedPropertyAsync();
        await AddRoomAsync(property.Id, "101");
        var audit = Get<IAuditLogService>();
        // Logged before SignIn; the assertion below expects this entry to carry UserId admin-1
        // together with the stranger email and address passed here.
        await audit.LogAuthenticationAsync(AuditActions.LoginFailed, "เข้าสู่ระบบไม่สำเร็จ", userEmail: "stranger@test.local", ipAddress: "10.0.0.9");
        SignIn(AppRoles.Manager);
        await AddGuestAsync();

        var all = await audit.GetLogsAsync(new AuditLogFilter());
        var operations = await audit.GetLogsAsync(new AuditLogFilter { Category = AuditLogCategory.Operation });
        // An email filter that is padded with spaces and holds only part of an address must still
        // match exactly one entry, the Manager's.
        var manager = await audit.GetLogsAsync(new AuditLogFilter { UserEmail = " manager@ " });
        var logins = await audit.GetLogsAsync(new AuditLogFilter { Category = AuditLogCategory.Authentication, FromDate = DateOnly.FromDateTime(DateTime.Today), ToDate = DateOnly.FromDateTime(DateTime.Today) });

        Assert.Equal([AuditActions.GuestCreate, AuditActions.LoginFailed, AuditActions.RoomCreate], all.Select(a => a.Action));
        Assert.Equal([AuditActions.GuestCreate, AuditActions.RoomCreate], operations.Select(a => a.Action));
        Assert.Equal(("user-1", "Room", "Guest"), (manager.Single().UserId, operations[1].EntityType, operations[0].EntityType));
        Assert.Equal(("stranger@test.local", "admin-1", "10.0.0.9"), (logins.Single().UserEmail, logins.Single().UserId, logins.Single().IpAddress));
        Assert.Single(await audit.GetLogsAsync(new AuditLogFilter { Take = 1 }));
    }

    [Fact]
    public async Task EmployeeAndSignedOutCallers_SeeNoEntries()
    {
        await Get<IAuditLogService>().LogOperationAsync(AuditActions.RoomUpdate, "แก้ไขห้อง");

        SignIn(AppRoles.Employee);
        Assert.Empty(await Get<IAuditLogService>().GetLogsAsync(new AuditLogFilter()));
        // Clearing the context leaves the caller signed out.
        User.Context = null;
        Assert.Empty(await Get<IAuditLogService>().GetLogsAsync(new AuditLogFilter()));
    }

    [Fact]
    public async Task Purge_RemovesEntriesOlderThanTheRetentionDays()
    {
        var audit = Get<IAuditLogService>();
        // Sets retention to 10 days; this settings change also writes an audit entry, which the
        // final assertion expects to survive the purge.
        Assert.True((await Get<ISystemSettingsService>().UpdateAsync(true, true, false, true, 10)).Success);
        await audit.LogOperationAsync(AuditActions.RoomCreate, "เก่า");
        await audit.LogOperationAsync(AuditActions.RoomUpdate, "ยังอยู่ในช่วง");
        // CreatedAt is rewritten directly in the database, to 11 and 9 days back, so the two
        // entries fall on either side of the 10-day limit.
        await Db.AuditLogs.Where(a => a.Message == "เก่า").ExecuteUpdateAsync(s => s.SetProperty(a => a.CreatedAt, DateTime.UtcNow.AddDays(-11)));
        await Db.AuditLogs.Where(a => a.Message == "ยังอยู่ในช่วง").ExecuteUpdateAsync(s => s.SetProperty(a => a.CreatedAt, DateTime.UtcNow.AddDays(-9)));

        await audit.PurgeExpiredAsync();

        // Messages are sorted so the check does not depend on the order GetLogsAsync returns them
        // in.
        Assert.Equal(["แก้ไขตั้งค่าระบบ (บิล/log)", "ยังอยู่ในช่วง"], (await audit.GetLogsAsync(new AuditLogFilter())).Select(a => a.Message).Order());
    }
}
