/*
 * Uses IGuestService for the whole guest lifecycle: input is trimmed and normalised on create,
 * active guests are searched, records are updated, and booking history is read after a paid stay.
 * It also checks that create is refused when the name field required for the guest's type is
 * blank, and that delete is refused once a guest has bookings while deactivation keeps the row.
 * Deactivation hides a guest from the search and active lists while GetAllAsync still returns it.
 */
using RentApartment.Core.Entities;
using RentApartment.Core.Enums;
using RentApartment.Data.Services;
using RentApartment.Tests.Support;

namespace RentApartment.Tests;

public sealed class GuestServiceTests : DatabaseTest
{
    private static readonly DateOnly Today = DateOnly.FromDateTime(DateTime.Today);

    [Fact]
    public async Task GuestJob_CreateSearchUpdateAndHistory()
    {
        var property = await SeedPropertyAsync();
        var room = await AddRoomAsync(property.Id, "101", dailyRate: 600m);
        var guests = Get<IGuestService>();

        // Name and phone carry surrounding spaces and the email is whitespace only, to show how
        // create cleans input.
        var guest = new Guest { GuestType = GuestType.Individual, FullName = "  สมชาย  ใจดี ", Phone = " 0812345678 ", Email = "  " };
        Assert.True((await guests.CreateAsync(guest)).Success);
        // "2345" matches the middle of the stored phone, so search matches part of a phone number.
        var found = Assert.Single(await guests.SearchActiveAsync("2345"));
        // Outer spaces are trimmed while the double space inside the name is kept.
        Assert.Equal("สมชาย  ใจดี", found.FullName);
        // An email made only of spaces is stored as null.
        Assert.Null(found.Email);

        found.Province = "เชียงใหม่";
        Assert.True((await guests.UpdateAsync(found)).Success);
        Assert.Equal("เชียงใหม่", (await guests.GetByIdAsync(guest.Id))!.Province);

        // Two nights at 600 give the 1200 that the history reports below.
        var booking = new DailyBooking { RoomId = room.Id, GuestId = guest.Id, GuestName = "", CheckInDate = Today, CheckOutDate = Today.AddDays(2) };
        var bookings = Get<IDailyBookingService>();
        Assert.True((await bookings.CreateAsync(booking)).Success);
        Assert.True((await bookings.MarkPaidAsync(booking.Id)).Success);

        var history = await guests.GetHistoryAsync(guest.Id);
        Assert.NotNull(history);
        Assert.Equal(1, history.DailyBookingCount);
        Assert.Equal(1200m, Assert.Single(history.DailyBookings).Amount);
        Assert.Equal(1200m, history.TotalRevenue);
        // An unknown id returns null rather than an empty history.
        Assert.Null(await guests.GetHistoryAsync(guest.Id + 100));
    }

    [Fact]
    public async Task Create_RefusesBlankName_ForPersonAndCompany()
    {
        var guests = Get<IGuestService>();

        // An individual needs FullName, and a filled CompanyName does not make up for a blank one.
        var person = await guests.CreateAsync(new Guest { GuestType = GuestType.Individual, FullName = " ", CompanyName = "บริษัท" });
        // A company needs CompanyName, and a filled FullName does not make up for it.
        var company = await guests.CreateAsync(new Guest { GuestType = GuestType.Company, FullName = "สมชาย" });

        Assert.Equal((false, "กรุณาระบุชื่อ-นามสกุล"), person);
        Assert.Equal((false, "กรุณาระบุชื่อบริษัท"), company);
        // Neither refused guest was stored.
        Assert.Empty(await guests.GetAllAsync());
    }

    [Fact]
    public async Task Delete_RefusedWithHistory_AllowedWithout()
    {
        var property = await SeedPropertyAsync();
        var room = await AddRoomAsync(property.Id, "101");
        var withHistory = await AddGuestAsync("มีประวัติ");
        var without = await AddGuestAsync("ไม่มีประวัติ");
        var booking = new DailyBooking { RoomId = room.Id, GuestId = withHistory.Id, GuestName = "", CheckInDate = Today, CheckOutDate = Today.AddDays(1) };
        Assert.True((await Get<IDailyBookingService>().CreateAsync(booking)).Success);
        var guests = Get<IGuestService>();

        var refused = await guests.DeleteAsync(withHistory.Id);
        var deleted = await guests.DeleteAsync(without.Id);

        Assert.False(refused.Success);
        // Only a fragment of the refusal message is checked, so the wording around it can change.
        Assert.Contains("ปิดใช้งานแทน", refused.Message);
        Assert.True(deleted.Success);
        Assert.Equal(["มีประวัติ"], (await guests.GetAllAsync()).Select(g => g.FullName));
    }

    [Fact]
    public async Task Deactivate_KeepsGuest_ButDropsItFromSearchAndActiveList()
    {
        var guest = await AddGuestAsync();
        // A Company-type guest with no CompanyName, which CreateAsync would refuse;
        // CreateWalkInAsync accepts it.
        var walkIn = new Guest { GuestType = GuestType.Company, FullName = "ลูกค้าหน้าร้าน" };
        var guests = Get<IGuestService>();
        Assert.True((await guests.CreateWalkInAsync(walkIn)).Success);

        Assert.True((await guests.DeactivateAsync(guest.Id)).Success);

        Assert.Empty(await guests.SearchActiveAsync("สมชาย"));
        // The walk-in comes back as Individual, even though it was created with the Company type.
        Assert.Equal(GuestType.Individual, Assert.Single(await guests.GetActiveAsync()).GuestType);
        // The deactivated guest is still stored, so GetAllAsync returns both guests.
        Assert.Equal(2, (await guests.GetAllAsync()).Count);
        // A query made only of spaces matches nothing.
        Assert.Empty(await guests.SearchActiveAsync("   "));
    }
}
