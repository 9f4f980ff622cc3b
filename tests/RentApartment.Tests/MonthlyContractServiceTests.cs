/*
 * Exercises the monthly contract service against a real database seeded through the DatabaseTest
 * helpers, following each contract step through to the status of its room. Each test seeds a
 * property, rooms and a guest, calls the service, then compares the returned (Success, Message)
 * pair and the stored room and contract state. Refusals are matched as exact message strings, so
 * any change of wording in the service breaks these asserts.
 */
using RentApartment.Core.Entities;
using RentApartment.Core.Enums;
using RentApartment.Data.Services;
using RentApartment.Tests.Support;

namespace RentApartment.Tests;

public sealed class MonthlyContractServiceTests : DatabaseTest
{
    /// <summary>
    /// Read once when the class is first used, so every test takes its relative start and end dates
    /// from the same date.
    /// </summary>
    private static readonly DateOnly Today = DateOnly.FromDateTime(DateTime.Today);

    /// <summary>
    /// Reloads the room through the room service instead of reading the Room object given to
    /// AddRoomAsync, so it sees the status the contract service stored; a missing room throws
    /// instead of failing an assert.
    /// </summary>
    private async Task<RoomStatus> RoomStatusAsync(int roomId) => (await Get<IRoomService>().GetByIdAsync(roomId))!.Status;

    [Fact]
    public async Task ContractJob_CreateMoveRoomAndEnd()
    {
        var property = await SeedPropertyAsync();
        var first = await AddRoomAsync(property.Id, "201", RentalMode.MonthlyOnly);
        var second = await AddRoomAsync(property.Id, "202");
        await AddRoomAsync(property.Id, "101", RentalMode.DailyOnly);
        var guest = await AddGuestAsync();
        var contracts = Get<IMonthlyContractService>();

        // Starts five days ago with no end date, so the contract is current and its room turns
        // Occupied at once.
        var contract = await AddContractAsync(first.Id, guest.Id, Today.AddDays(-5));
        Assert.Equal(RoomStatus.Occupied, await RoomStatusAsync(first.Id));
        // Of the three rooms only 101 is DailyOnly, so a count of two fits 201 and 202, with 201
        // counted although it is now occupied.
        Assert.Equal(2, (await contracts.GetMonthlyRentableRoomsAsync()).Count);
        // AddContractAsync passes an empty TenantName, so the name read back here is the guest's
        // full name, filled in by the service.
        Assert.Equal("สมชาย ใจดี", (await contracts.GetByIdAsync(contract.Id))!.TenantName);

        // A fresh copy is moved to room 202 with a new rent; the update has to move the occupancy
        // along with it.
        var move = (await contracts.GetByIdAsync(contract.Id))!;
        move.RoomId = second.Id;
        move.MonthlyRent = 3200m;
        Assert.True((await contracts.UpdateAsync(move)).Success);
        // In the same update the old room goes back to Available and the new one becomes Occupied.
        Assert.Equal((RoomStatus.Available, RoomStatus.Occupied), (await RoomStatusAsync(first.Id), await RoomStatusAsync(second.Id)));

        Assert.True((await contracts.EndAsync(contract.Id)).Success);
        var ended = Assert.Single(await contracts.GetAllAsync());
        // Ending stamps today as EndDate and keeps 3200, the rent set during the move.
        Assert.Equal((ContractStatus.Ended, Today, 3200m), (ended.Status, ended.EndDate, ended.MonthlyRent));
        Assert.Equal(RoomStatus.Available, await RoomStatusAsync(second.Id));
    }

    [Fact]
    public async Task Create_RefusesDailyOnlyRoomOverlapAndBadValues()
    {
        var property = await SeedPropertyAsync();
        var dailyOnly = await AddRoomAsync(property.Id, "101", RentalMode.DailyOnly);
        var room = await AddRoomAsync(property.Id, "201", RentalMode.MonthlyOnly);
        var guest = await AddGuestAsync();
        // An existing contract on 201 running from today to six months ahead; the drafts below are
        // measured against it.
        await AddContractAsync(room.Id, guest.Id, Today, Today.AddMonths(6));
        var contracts = Get<IMonthlyContractService>();

        // Drafts differ only in room and dates, with an empty tenant name and a rent of 3000, so
        // the only reason to refuse is the case under test.
        MonthlyContract Draft(int roomId, DateOnly start, DateOnly? end = null) =>
            new() { RoomId = roomId, GuestId = guest.Id, TenantName = "", StartDate = start, EndDate = end, MonthlyRent = 3000m };

        Assert.Equal((false, "ห้องนี้รองรับเฉพาะรายวัน"), await contracts.CreateAsync(Draft(dailyOnly.Id, Today)));
        // A start five months ahead lies inside the existing six-month contract, so the overlap
        // refusal is expected.
        Assert.Equal((false, "ช่วงสัญญาทับซ้อนกับสัญญารายเดือนอื่นในห้องนี้"), await contracts.CreateAsync(Draft(room.Id, Today.AddMonths(5))));
        // An end equal to the start is refused; the end must come strictly after the start.
        Assert.Equal((false, "วันสิ้นสัญญาต้องหลังวันเริ่มสัญญา"), await contracts.CreateAsync(Draft(room.Id, Today, Today)));
        // Starts on the day the existing contract ends, which the last line shows is allowed; it
        // is refused only for the extra monthly fee given without a description.
        var withFee = Draft(room.Id, Today.AddMonths(6));
        withFee.OtherMonthlyFee = 100m;
        Assert.Equal((false, "กรุณาระบุรายละเอียดค่าอื่น ๆ จากสัญญา"), await contracts.CreateAsync(withFee));
        // The same start date without the fee succeeds, so a contract may begin on the day the
        // previous one ends.
        Assert.True((await contracts.CreateAsync(Draft(room.Id, Today.AddMonths(6)))).Success);
    }

    [Fact]
    public async Task Create_RefusedWhileDailyStayOverlaps_AvailabilityNamesIt()
    {
        var property = await SeedPropertyAsync();
        var room = await AddRoomAsync(property.Id, "201");
        var guest = await AddGuestAsync();
        // Two nights from three days ahead, so check-in is on day 3 and checkout on day 5.
        await BookAsync(room.Id, guest.Id, Today.AddDays(3));
        var contracts = Get<IMonthlyContractService>();

        // Asked from today with no end, the only room is not available and is labelled with the
        // daily-booking status, because the booking lies inside that open range.
        var availability = Assert.Single(await contracts.GetRoomAvailabilityAsync(Today, null));
        var contract = new MonthlyContract { RoomId = room.Id, GuestId = guest.Id, TenantName = "", StartDate = Today, MonthlyRent = 3000m };

        Assert.Equal((false, "จองรายวัน"), (availability.IsAvailable, availability.StatusLabel));
        Assert.Equal((false, "ช่วงสัญญาทับซ้อนกับการจองรายวันในห้องนี้"), await contracts.CreateAsync(contract));
        // From day five, the booking's checkout day, the room shows as available, so the checkout
        // day itself is not treated as overlap.
        Assert.True(Assert.Single(await contracts.GetRoomAvailabilityAsync(Today.AddDays(5), null)).IsAvailable);
    }

    [Fact]
    public async Task TerminateAndDelete_FreeTheRoom_DeleteWaitsForBillsToBeCancelled()
    {
        var property = await SeedPropertyAsync();
        var room = await AddRoomAsync(property.Id, "201");
        var guest = await AddGuestAsync();
        // Starts on the first of the current month so that a bill for this year and month falls
        // inside the contract.
        var contract = await AddContractAsync(room.Id, guest.Id, new DateOnly(Today.Year, Today.Month, 1));
        var contracts = Get<IMonthlyContractService>();
        var bill = new MonthlyBill { MonthlyContractId = contract.Id, BillingYear = Today.Year, BillingMonth = Today.Month, RentAmount = 3000m };
        Assert.True((await Get<IMonthlyBillService>().CreateAsync(bill)).Success);

        // Deleting is refused while the contract is still active.
        Assert.Equal((false, "ลบได้เฉพาะสัญญาที่ปิดหรือยกเลิกแล้ว"), await contracts.DeleteAsync(contract.Id));
        Assert.True((await contracts.TerminateAsync(contract.Id)).Success);
        Assert.Equal(RoomStatus.Available, await RoomStatusAsync(room.Id));
        // A second termination is refused because the contract is no longer active.
        Assert.Equal((false, "ยกเลิกได้เฉพาะสัญญาที่กำลังเช่า"), await contracts.TerminateAsync(contract.Id));
        // Even a terminated contract can't be deleted while one of its bills is not cancelled.
        Assert.Equal((false, "มีบิลที่ยังไม่ยกเลิก — ยกเลิกบิลก่อน"), await contracts.DeleteAsync(contract.Id));

        Assert.True((await Get<IMonthlyBillService>().CancelAsync(bill.Id)).Success);
        // Once the bill is cancelled the delete succeeds, and the bill list is empty afterwards as
        // well.
        Assert.True((await contracts.DeleteAsync(contract.Id)).Success);
        Assert.Empty(await contracts.GetAllAsync());
        Assert.Empty(await Get<IMonthlyBillService>().GetAllAsync());
    }

    [Fact]
    public async Task TerminateOrEnd_KeepsRoomOccupied_WhileAnotherContractIsActive()
    {
        var property = await SeedPropertyAsync();
        var room = await AddRoomAsync(property.Id, "201");
        var guest = await AddGuestAsync();
        var contracts = Get<IMonthlyContractService>();
        // Three contracts on one room: one ended 30 days ago, a current one running a month ahead,
        // and an open-ended one starting the day the current one ends.
        var past = await AddContractAsync(room.Id, guest.Id, Today.AddDays(-60), Today.AddDays(-30));
        var current = await AddContractAsync(room.Id, guest.Id, Today.AddDays(-5), Today.AddMonths(1));
        await AddContractAsync(room.Id, guest.Id, Today.AddMonths(1));

        // Ending the past contract leaves the room Occupied because the current one still holds
        // it.
        Assert.True((await contracts.EndAsync(past.Id)).Success);
        Assert.Equal(RoomStatus.Occupied, await RoomStatusAsync(room.Id));
        // After the current contract is terminated the room stays Occupied, since the contract
        // starting a month ahead is still on record.
        Assert.True((await contracts.TerminateAsync(current.Id)).Success);
        Assert.Equal(RoomStatus.Occupied, await RoomStatusAsync(room.Id));
    }
}
