/*
 * Checks IMeterReadingService on water and electric readings per room and month. A saved reading
 * supplies the next period's suggested previous values, and upsert creates or overwrites one row
 * per room and period, filling omitted previous values from the suggestion. Save refuses readings
 * that go backwards, bad months and duplicates. Batch sync returns one result per item, or a
 * single failure when the period itself is invalid. The meterable room list leaves out daily-only
 * rooms.
 */
using RentApartment.Core.Entities;
using RentApartment.Core.Enums;
using RentApartment.Core.Models;
using RentApartment.Data.Services;
using RentApartment.Tests.Support;

namespace RentApartment.Tests;

public sealed class MeterReadingServiceTests : DatabaseTest
{
    [Fact]
    public async Task MeterJob_SaveSuggestUpsertAndDelete()
    {
        var property = await SeedPropertyAsync();
        var room = await AddRoomAsync(property.Id, "201", RentalMode.MonthlyOnly);
        var meters = Get<IMeterReadingService>();

        // January's readings: water 90 to 100 and electric 1000 to 1200.
        var january = new MeterReading { RoomId = room.Id, ReadingYear = 2025, ReadingMonth = 1, WaterPreviousReading = 90m, WaterCurrentReading = 100m, ElectricPreviousReading = 1000m, ElectricCurrentReading = 1200m };
        Assert.True((await meters.SaveAsync(january)).Success);
        // February's suggestion takes January's current readings as its previous ones, with a hint
        // naming the source period as 01/2025.
        var suggestion = (await meters.GetSuggestedPreviousAsync(room.Id, 2025, 2))!;
        Assert.Equal((100m, 1200m, "ดึงจากมิเตอร์ 01/2025"), (suggestion.WaterPreviousReading, suggestion.ElectricPreviousReading, suggestion.SourceHint));

        // The previous readings are omitted, so the row is filled from the suggestion: 100 and
        // 1200.
        var (created, _, saved) = await meters.UpsertAsync(room.Id, 2025, 2, 110m, 1350m);
        Assert.True(created);
        Assert.Equal((100m, 1200m), (saved!.WaterPreviousReading, saved.ElectricPreviousReading));
        // The same room and period again overwrites the row. The first tuple element is true on
        // both calls, so it does not tell a create from an update.
        var (updated, _, overwritten) = await meters.UpsertAsync(room.Id, 2025, 2, 115m, 1400m, notes: "  อ่านซ้ำ ");
        Assert.True(updated);
        // The row keeps the same Id; the current water becomes 115, the previous stays 100 and the
        // notes are trimmed.
        Assert.Equal((saved.Id, 115m, 100m, "อ่านซ้ำ"), (overwritten!.Id, overwritten.WaterCurrentReading, overwritten.WaterPreviousReading, overwritten.Notes));

        Assert.Equal(2, (await meters.GetAllAsync()).Count);
        // Filtering by month leaves only February, and its Room navigation is loaded.
        Assert.Equal("201", Assert.Single(await meters.GetAllAsync(new MeterListFilter { ReadingMonth = 2 })).Room!.RoomNumber);
        Assert.Equal(saved.Id, (await meters.GetByRoomPeriodAsync(room.Id, 2025, 2))!.Id);
        Assert.True((await meters.DeleteAsync(january.Id)).Success);
        Assert.Null(await meters.GetByIdAsync(january.Id));
    }

    [Fact]
    public async Task Save_RefusesBackwardsReadingBadPeriodAndDuplicate()
    {
        var property = await SeedPropertyAsync();
        var room = await AddRoomAsync(property.Id, "201");
        var meters = Get<IMeterReadingService>();

        // Every reading made here has a previous water value of 100; only the current value and
        // the month change.
        MeterReading Reading(int month, decimal waterCurrent) =>
            new() { RoomId = room.Id, ReadingYear = 2025, ReadingMonth = month, WaterPreviousReading = 100m, WaterCurrentReading = waterCurrent };

        // A current reading of 99 is below the previous 100 and is refused.
        Assert.Equal((false, "เลขมิเตอร์ปัจจุบันต้องไม่น้อยกว่าเดือนก่อน"), await meters.SaveAsync(Reading(3, 99m)));
        // Month 13 is refused as an invalid period.
        Assert.Equal((false, "งวดมิเตอร์ไม่ถูกต้อง"), await meters.SaveAsync(Reading(13, 120m)));
        Assert.True((await meters.SaveAsync(Reading(3, 120m))).Success);
        // A second save for the same room and period is refused; the message points to editing
        // instead.
        Assert.Equal((false, "มีมิเตอร์งวดนี้ของห้องนี้อยู่แล้ว — ใช้แก้ไขแทน"), await meters.SaveAsync(Reading(3, 130m)));
        // Only March exists, so January gets 0 and no hint, because a later reading is not used as
        // the previous one.
        var firstReading = (await meters.GetSuggestedPreviousAsync(room.Id, 2025, 1))!;
        Assert.Equal((0m, null), (firstReading.WaterPreviousReading, firstReading.SourceHint));
    }

    [Fact]
    public async Task Sync_OneResultPerItem_InvalidPeriodGivesOneFailure()
    {
        var property = await SeedPropertyAsync();
        var room = await AddRoomAsync(property.Id, "201");
        var meters = Get<IMeterReadingService>();
        var items = new List<MeterSyncItem>
        {
            new() { RoomId = room.Id, WaterCurrentReading = 10m, ElectricCurrentReading = 20m },
            new() { RoomId = room.Id + 99, WaterCurrentReading = 10m, ElectricCurrentReading = 20m },
        };

        // The results come back in item order, and a missing room fails without stopping the valid
        // item.
        var results = await meters.SyncAsync(2025, 4, items);
        // Month 0 gives one failure for the whole batch, with RoomId 0, instead of one result per
        // item.
        var invalid = Assert.Single(await meters.SyncAsync(2025, 0, items));

        Assert.Equal([(room.Id, true, null), (room.Id + 99, false, "ไม่พบห้องพัก")], results.Select(r => (r.RoomId, r.Success, r.Error)));
        // A successful item reports the id of the row it wrote.
        Assert.NotNull(results[0].MeterReadingId);
        Assert.Equal((0, false, "งวดมิเตอร์ไม่ถูกต้อง"), (invalid.RoomId, invalid.Success, invalid.Error));
    }

    [Fact]
    public async Task MeterableRooms_LeaveDailyOnlyRoomsOut()
    {
        var property = await SeedPropertyAsync();
        await AddRoomAsync(property.Id, "101", RentalMode.DailyOnly);
        await AddRoomAsync(property.Id, "201", RentalMode.MonthlyOnly);
        await AddRoomAsync(property.Id, "301", RentalMode.Both);

        // The daily-only room 101 is left out; 201 and 301 remain, in that order.
        Assert.Equal(["201", "301"], (await Get<IMeterReadingService>().GetMeterableRoomsAsync()).Select(r => r.RoomNumber));
    }
}
