/*
 * Drives IDailyBookingService against a test database through the DatabaseTest helpers, where each
 * test seeds its own property, room and guest. A booking moves from reserved through check-in,
 * payment and check-out, and some steps also change the room's status, which is re-read through
 * IRoomService. The tests check that totals follow daily rate × nights, that bad dates, overlaps,
 * monthly-only rooms and active contracts are refused, which status allows cancel, delete, pay and
 * edit, and how the availability view labels each room.
 */
using RentApartment.Core.Constants;
using RentApartment.Core.Entities;
using RentApartment.Core.Enums;
using RentApartment.Data.Services;
using RentApartment.Tests.Support;

namespace RentApartment.Tests;

public sealed class DailyBookingServiceTests : DatabaseTest
{
    /// <summary>
    /// Dates are taken relative to the real current day, so every assertion uses offsets from Today
    /// rather than fixed dates.
    /// </summary>
    private static readonly DateOnly Today = DateOnly.FromDateTime(DateTime.Today);

    /// <summary>
    /// Creates one room at a daily rate of 650, so totals read as 650 × nights, for example 3
    /// nights give 1950.
    /// </summary>
    private async Task<(Room Room, Guest Guest)> SetupAsync(RentalMode mode = RentalMode.Both)
    {
        var property = await SeedPropertyAsync();
        return (await AddRoomAsync(property.Id, "101", mode, dailyRate: 650m), await AddGuestAsync());
    }

    /// <summary>
    /// Reads the room back through IRoomService, so that room status changes made by the booking
    /// service are seen from the room side.
    /// </summary>
    private async Task<RoomStatus> RoomStatusAsync(int roomId) => (await Get<IRoomService>().GetByIdAsync(roomId))!.Status;

    [Fact]
    public async Task BookingJob_CreateCheckInPayCheckOutDelete()
    {
        var (room, guest) = await SetupAsync();
        var bookings = Get<IDailyBookingService>();

        var booking = await BookAsync(room.Id, guest.Id, Today, nights: 3);
        var stored = (await bookings.GetByIdAsync(booking.Id))!;
        // 650 × 3 nights = 1950. The guest's name and phone are copied onto the booking, and a new
        // booking starts as Reserved.
        Assert.Equal((1950m, "สมชาย ใจดี", "081-234-5678", BookingStatus.Reserved), (stored.TotalAmount, stored.GuestName, stored.GuestPhone, stored.Status));
        // A reservation does not remove the room from the daily-rentable list.
        Assert.Single(await bookings.GetDailyRentableRoomsAsync());

        Assert.True((await bookings.CheckInAsync(booking.Id)).Success);
        Assert.Equal(RoomStatus.Occupied, await RoomStatusAsync(room.Id));
        Assert.True((await bookings.MarkPaidAsync(booking.Id)).Success);
        // A second payment on the same booking is refused with a message rather than passing
        // silently.
        Assert.Equal((false, "บันทึกชำระแล้ว"), await bookings.MarkPaidAsync(booking.Id));
        Assert.True((await bookings.CheckOutAsync(booking.Id)).Success);
        // Check-out puts the room into Cleaning, not straight back to free.
        Assert.Equal(RoomStatus.Cleaning, await RoomStatusAsync(room.Id));

        Assert.True((await bookings.DeleteAsync(booking.Id)).Success);
        Assert.Empty(await bookings.GetAllAsync());
    }

    [Fact]
    public async Task Create_RefusesOverlap_ButAllowsStartOnAnothersCheckOutDay()
    {
        var (room, guest) = await SetupAsync();
        var bookings = Get<IDailyBookingService>();
        // The first stay runs from Today to check-out on Today+2.
        await BookAsync(room.Id, guest.Id, Today, nights: 2);

        // Today+1 to Today+3 shares the night of Today+1 with the first stay, so it is refused as
        // an overlap.
        var overlap = new DailyBooking { RoomId = room.Id, GuestId = guest.Id, GuestName = "", CheckInDate = Today.AddDays(1), CheckOutDate = Today.AddDays(3) };
        Assert.Equal((false, "ช่วงวันที่ทับซ้อนกับการจองอื่นในห้องนี้"), await bookings.CreateAsync(overlap));
        // Starting on Today+2, the first stay's check-out day, is accepted, so a stay does not
        // block its own check-out day.
        await BookAsync(room.Id, guest.Id, Today.AddDays(2));

        // Equal check-in and check-out dates, a zero-night stay, are refused.
        var reversed = new DailyBooking { RoomId = room.Id, GuestId = guest.Id, GuestName = "", CheckInDate = Today, CheckOutDate = Today };
        Assert.Equal((false, "วันเช็คเอาต์ต้องหลังวันเช็คอิน"), await bookings.CreateAsync(reversed));
        // GuestId is left at its default, and the typed GuestName does not replace a chosen guest.
        var noGuest = new DailyBooking { RoomId = room.Id, GuestName = "x", CheckInDate = Today.AddDays(10), CheckOutDate = Today.AddDays(11) };
        Assert.Equal((false, "กรุณาเลือกลูกค้า"), await bookings.CreateAsync(noGuest));
        // Only the two accepted bookings were stored; every refused one left nothing behind.
        Assert.Equal(2, (await bookings.GetAllAsync()).Count);
    }

    [Fact]
    public async Task Create_RefusesMonthlyOnlyRoom_AndStayInsideActiveContract()
    {
        var property = await SeedPropertyAsync();
        var monthlyOnly = await AddRoomAsync(property.Id, "201", RentalMode.MonthlyOnly);
        var both = await AddRoomAsync(property.Id, "202");
        var guest = await AddGuestAsync();
        // The contract covers Today-10 to Today+30, so a one-night stay from Today in this Both
        // room falls inside it.
        await AddContractAsync(both.Id, guest.Id, Today.AddDays(-10), Today.AddDays(30));
        var bookings = Get<IDailyBookingService>();

        var first = new DailyBooking { RoomId = monthlyOnly.Id, GuestId = guest.Id, GuestName = "", CheckInDate = Today, CheckOutDate = Today.AddDays(1) };
        var second = new DailyBooking { RoomId = both.Id, GuestId = guest.Id, GuestName = "", CheckInDate = Today, CheckOutDate = Today.AddDays(1) };

        Assert.Equal((false, "ห้องนี้รองรับเฉพาะรายเดือน"), await bookings.CreateAsync(first));
        Assert.Equal((false, "ช่วงวันที่ทับซ้อนกับสัญญารายเดือนในห้องนี้"), await bookings.CreateAsync(second));
    }

    [Fact]
    public async Task Availability_LabelsFreeReservedOccupiedAndMaintenance()
    {
        var property = await SeedPropertyAsync();
        var guest = await AddGuestAsync();
        var rooms = new List<Room>();
        // Rooms 101 to 104 are added in order, and the label and availability lists below are
        // compared in that order.
        foreach (var number in new[] { "101", "102", "103", "104" })
            rooms.Add(await AddRoomAsync(property.Id, number));
        // The monthly-only room 105 does not appear in the availability list, which has four
        // entries.
        await AddRoomAsync(property.Id, "105", RentalMode.MonthlyOnly);
        var reserved = await BookAsync(rooms[1].Id, guest.Id, Today);
        var occupied = await BookAsync(rooms[2].Id, guest.Id, Today);
        var bookings = Get<IDailyBookingService>();
        Assert.True((await bookings.CheckInAsync(occupied.Id)).Success);
        var maintenance = (await Get<IRoomService>().GetByIdAsync(rooms[3].Id))!;
        maintenance.Status = RoomStatus.Maintenance;
        Assert.True((await Get<IRoomService>().UpdateAsync(maintenance)).Success);

        // The asserts expect the two stays booked from Today to still cover Today+1 to Today+2.
        var availability = await bookings.GetRoomAvailabilityAsync(Today.AddDays(1), Today.AddDays(2));
        // Passing reserved.Id leaves that booking out of the check, so room 102 shows as free for
        // the same window.
        var excluding = await bookings.GetRoomAvailabilityAsync(Today, Today.AddDays(1), reserved.Id);

        Assert.Equal(["ว่าง", "จองแล้ว", "มีผู้พัก", "ซ่อมบำรุง"], availability.Select(a => a.StatusLabel));
        Assert.Equal([true, false, false, false], availability.Select(a => a.IsAvailable));
        Assert.StartsWith("สมชาย ใจดี · ", availability[1].Detail);
        Assert.True(excluding[1].IsAvailable);
        // A range whose start equals its end returns no rows at all.
        Assert.Empty(await bookings.GetRoomAvailabilityAsync(Today, Today));
    }

    [Fact]
    public async Task StatusRules_CancelOnlyReserved_DeleteOnlyCancelledOrCheckedOut_PayNotCancelled()
    {
        var (room, guest) = await SetupAsync();
        var bookings = Get<IDailyBookingService>();
        var checkedIn = await BookAsync(room.Id, guest.Id, Today);
        // The second booking starts five days later in the same room, so it does not overlap the
        // first.
        var reserved = await BookAsync(room.Id, guest.Id, Today.AddDays(5));
        Assert.True((await bookings.CheckInAsync(checkedIn.Id)).Success);

        // Each line hits one status rule: cancel needs Reserved, check-out needs checked-in,
        // delete needs cancelled or checked out, pay is refused once cancelled, and check-in needs
        // Reserved.
        Assert.Equal((false, "ยกเลิกได้เฉพาะการจองที่ยังไม่เช็คอิน"), await bookings.CancelAsync(checkedIn.Id));
        Assert.Equal((false, "เช็คเอาต์ได้เฉพาะห้องที่เช็คอินแล้ว"), await bookings.CheckOutAsync(reserved.Id));
        Assert.Equal((false, "ลบได้เฉพาะรายการที่ยกเลิกหรือเช็คเอาต์แล้ว"), await bookings.DeleteAsync(reserved.Id));
        Assert.True((await bookings.CancelAsync(reserved.Id)).Success);
        Assert.Equal((false, "การจองถูกยกเลิกแล้ว"), await bookings.MarkPaidAsync(reserved.Id));
        Assert.Equal((false, "เช็คอินได้เฉพาะสถานะจองแล้ว"), await bookings.CheckInAsync(reserved.Id));
        Assert.True((await bookings.DeleteAsync(reserved.Id)).Success);
    }

    [Fact]
    public async Task Update_RecalculatesTotal_OnlyWhileReserved()
    {
        var (room, guest) = await SetupAsync();
        var bookings = Get<IDailyBookingService>();
        var booking = await BookAsync(room.Id, guest.Id, Today, nights: 1);

        var edit = (await bookings.GetByIdAsync(booking.Id))!;
        // Stretching the stay from 1 to 4 nights with TotalAmount cleared leads to a stored total
        // of 650 × 4 = 2600.
        edit.CheckOutDate = Today.AddDays(4);
        edit.TotalAmount = null;
        Assert.True((await bookings.UpdateAsync(edit)).Success);
        Assert.Equal(2600m, (await bookings.GetByIdAsync(booking.Id))!.TotalAmount);

        Assert.True((await bookings.CheckInAsync(booking.Id)).Success);
        // The same edit is refused once the booking is checked in.
        Assert.Equal((false, "แก้ไขได้เฉพาะการจองที่ยังไม่เช็คอิน"), await bookings.UpdateAsync(edit));
    }
}
