/*
 * Tests the room service's create, update, list and delete paths on a fresh database. This
 * includes refusing a room number that is already taken and refusing a delete from an Employee
 * caller. Each test checks both the returned (Success, Message) pair and the rooms left in the
 * list.
 */
using RentApartment.Core.Constants;
using RentApartment.Core.Entities;
using RentApartment.Core.Enums;
using RentApartment.Data.Services;
using RentApartment.Tests.Support;

namespace RentApartment.Tests;

public sealed class RoomServiceTests : DatabaseTest
{
    [Fact]
    public async Task Create_AddsRoom_AndRefusesSameNumber()
    {
        var property = await SeedPropertyAsync();
        var rooms = Get<IRoomService>();

        await AddRoomAsync(property.Id, "101");
        // Same number as the room just added, so the create is refused and only one room remains.
        var (success, message) = await rooms.CreateAsync(new Room { PropertyId = property.Id, RoomNumber = "101" });

        Assert.False(success);
        Assert.Equal("เลขห้อง 101 มีอยู่แล้ว", message);
        Assert.Single(await rooms.GetAllAsync());
    }

    [Fact]
    public async Task RoomsJob_UpdateListAndDelete()
    {
        var property = await SeedPropertyAsync();
        var rooms = Get<IRoomService>();
        var first = await AddRoomAsync(property.Id, "101");
        await AddRoomAsync(property.Id, "102");

        var edit = (await rooms.GetByIdAsync(first.Id))!;
        edit.RoomNumber = "103";
        // The padded building name is stored trimmed to "A", as the check below shows.
        edit.Building = "  A ";
        edit.Status = RoomStatus.Maintenance;
        Assert.True((await rooms.UpdateAsync(edit)).Success);
        // Renaming to 102, which the other room holds, is refused, and the stored room keeps 103
        // and its other edits.
        edit.RoomNumber = "102";
        Assert.Equal((false, "เลขห้อง 102 มีอยู่แล้ว"), await rooms.UpdateAsync(edit));

        var updated = (await rooms.GetByIdAsync(first.Id))!;
        Assert.Equal(("103", "A", RoomStatus.Maintenance), (updated.RoomNumber, updated.Building, updated.Status));
        Assert.True((await rooms.DeleteAsync(first.Id)).Success);
        Assert.Equal(["102"], (await rooms.GetAllAsync()).Select(r => r.RoomNumber));
        // Deleting the same id a second time reports that the room was not found.
        Assert.Equal((false, "ไม่พบห้องพัก"), await rooms.DeleteAsync(first.Id));
    }

    [Fact]
    public async Task Delete_RefusedForEmployee()
    {
        var property = await SeedPropertyAsync();
        var room = await AddRoomAsync(property.Id, "101");
        // Replaces the default Admin caller, so the delete is refused and the room stays.
        SignIn(AppRoles.Employee);

        Assert.Equal((false, "ไม่มีสิทธิ์ดำเนินการนี้"), await Get<IRoomService>().DeleteAsync(room.Id));
        Assert.Single(await Get<IRoomService>().GetAllAsync());
    }
}
