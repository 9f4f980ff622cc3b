/*
 * Checks the authorization gate through services resolved from the database test fixture. With no
 * signed-in user, creating a room and an explicit permission check both return a failure tuple
 * carrying the same sign-in message. A Manager can cancel a booking but gets the no-permission
 * tuple from the system settings update.
 */
using RentApartment.Core.Constants;
using RentApartment.Core.Enums;
using RentApartment.Core.Security;
using RentApartment.Data.Services;
using RentApartment.Tests.Support;

namespace RentApartment.Tests;

public sealed class AuthorizationCheckerTests : DatabaseTest
{
    [Fact]
    public async Task AuthorizationJob_SignedOutCallerIsRefusedWithTheSignInMessage()
    {
        var property = await SeedPropertyAsync();
        // User.Context is cleared only after seeding, so the property stays in the database and
        // the calls below run as signed out.
        User.Context = null;

        Assert.Equal((false, "กรุณาเข้าสู่ระบบ"), await Get<IRoomService>().CreateAsync(new() { PropertyId = property.Id, RoomNumber = "101" }));
        Assert.Equal((false, "กรุณาเข้าสู่ระบบ"), await Get<IAuthorizationChecker>().EnsurePermissionAsync(AppPermission.ViewAuditLogs, requireWrite: false));
        Assert.False(await Get<IAuthorizationChecker>().HasPermissionAsync(AppPermission.ViewAuditLogs));
    }

    [Fact]
    public async Task Manager_MayCancelABooking_ButNotUpdateSystemSettings()
    {
        var property = await SeedPropertyAsync();
        var room = await AddRoomAsync(property.Id, "101");
        var booking = await BookAsync(room.Id, (await AddGuestAsync()).Id, DateOnly.FromDateTime(DateTime.Today));
        // SignIn comes after the room, guest and booking are created, so only the cancel and
        // settings calls run under the Manager role.
        SignIn(AppRoles.Manager);

        Assert.True((await Get<IDailyBookingService>().CancelAsync(booking.Id)).Success);
        Assert.Equal((false, "ไม่มีสิทธิ์ดำเนินการนี้"), await Get<ISystemSettingsService>().UpdateAsync(true, true, true, true, 30));
        Assert.True(await Get<IAuthorizationChecker>().HasPermissionAsync(AppPermission.DeleteOrCancel));
    }
}
