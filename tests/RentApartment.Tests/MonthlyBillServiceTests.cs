/*
 * Covers IMonthlyBillService on one active contract with fixed fees and property rates of 18 for
 * water and 8 for electric. A draft combines the contract's fees with meter usage × rate, and
 * created bills move between Pending, Paid and Cancelled. Create and update recompute the total. A
 * cancelled bill's period can be created again and reuses that row, while a pending or paid bill
 * blocks a second bill for the same period. Other tests check refusals for periods outside the
 * contract, negative amounts and ended contracts.
 */
using RentApartment.Core.Entities;
using RentApartment.Core.Enums;
using RentApartment.Core.Models;
using RentApartment.Data.Services;
using RentApartment.Tests.Support;

namespace RentApartment.Tests;

public sealed class MonthlyBillServiceTests : DatabaseTest
{
    private static readonly DateOnly Today = DateOnly.FromDateTime(DateTime.Today);

    /// <summary>
    /// Water rate 18, electric rate 8, and a contract from 2025-01-15 with rent 3000 plus fees of
    /// 200, 100 and 50.
    /// </summary>
    private async Task<MonthlyContract> SetupContractAsync()
    {
        var property = await SeedPropertyAsync(waterRate: 18m, electricRate: 8m);
        var room = await AddRoomAsync(property.Id, "201");
        var guest = await AddGuestAsync();
        var contract = new MonthlyContract
        {
            RoomId = room.Id, GuestId = guest.Id, TenantName = "", StartDate = new DateOnly(2025, 1, 15), MonthlyRent = 3000m,
            CommonAreaFee = 200m, ParkingFee = 100m, OtherMonthlyFee = 50m, OtherMonthlyFeeDescription = "ค่าซักผ้า",
        };
        Assert.True((await Get<IMonthlyContractService>().CreateAsync(contract)).Success);
        return contract;
    }

    /// <summary>
    /// Copies the draft's amounts onto a 2025 bill. The TotalAmount of 1 does not survive: the paid
    /// bill later reads 4775, so the service works out the total itself.
    /// </summary>
    private static MonthlyBill FromDraft(int contractId, int month, BillDraft draft) => new()
    {
        MonthlyContractId = contractId, BillingYear = 2025, BillingMonth = month,
        RentAmount = draft.RentAmount, CommonAreaAmount = draft.CommonAreaAmount, ParkingAmount = draft.ParkingAmount,
        GarbageAmount = draft.GarbageAmount, OtherMonthlyAmount = draft.OtherMonthlyAmount, OtherMonthlyDescription = draft.OtherMonthlyDescription,
        WaterAmount = draft.WaterAmount, ElectricAmount = draft.ElectricAmount, TotalAmount = 1m,
    };

    [Fact]
    public async Task BillJob_DraftFromMeterCreateAndPay()
    {
        var contract = await SetupContractAsync();
        // Current readings are passed before previous ones: water goes from 100 to 112.5 and
        // electric from 1300 to 1450.
        await Get<IMeterReadingService>().UpsertAsync(contract.RoomId, 2025, 2, 112.5m, 1450m, 100m, 1300m);
        var bills = Get<IMonthlyBillService>();

        var draft = (await bills.GetBillDraftAsync(contract.Id, 2025, 2))!;
        Assert.Equal((3000m, 200m, 100m, 50m), (draft.RentAmount, draft.CommonAreaAmount, draft.ParkingAmount, draft.OtherMonthlyAmount));
        // Water is 12.5 units × 18 = 225 and electric is 150 units × 8 = 1200.
        Assert.Equal((12.5m, 225m, 150m, 1200m, true), (draft.WaterUnits, draft.WaterAmount, draft.ElectricUnits, draft.ElectricAmount, draft.HasMeterReading));
        // When a reading exists the draft carries no meter message.
        Assert.Null(draft.MeterStatusMessage);

        var bill = FromDraft(contract.Id, 2, draft);
        Assert.True((await bills.CreateAsync(bill)).Success);
        // The contract stays billable after a bill is created for it.
        Assert.Single(await bills.GetBillableContractsAsync());
        Assert.True((await bills.MarkPaidAsync(bill.Id)).Success);

        var paid = (await bills.GetByIdAsync(bill.Id))!;
        // 3000 + 200 + 100 + 50 + 225 + 1200 = 4775.
        Assert.Equal((4775m, BillStatus.Paid, "201"), (paid.TotalAmount, paid.Status, paid.MonthlyContract!.Room!.RoomNumber));
        Assert.NotNull(paid.PaidAt);
        // A bill that is already paid cannot be paid again.
        Assert.Equal((false, "บิลนี้ไม่สามารถบันทึกชำระได้"), await bills.MarkPaidAsync(bill.Id));
        Assert.Single(await bills.GetAllAsync(new BillListFilter { Status = BillStatus.Paid, BillingMonth = 2 }));
    }

    [Fact]
    public async Task Draft_WithoutReading_HasRentAndMessage_NullForBadMonthOrContract()
    {
        var contract = await SetupContractAsync();
        var bills = Get<IMonthlyBillService>();

        // March has no reading, so the draft has rent but zero for water and electric.
        var draft = (await bills.GetBillDraftAsync(contract.Id, 2025, 3))!;

        Assert.Equal((3000m, 0m, 0m, false), (draft.RentAmount, draft.WaterAmount, draft.ElectricAmount, draft.HasMeterReading));
        Assert.Equal("ยังไม่มีมิเตอร์งวดนี้ของห้องนี้ — บันทึกที่หน้ามิเตอร์ก่อน แล้วกดโหลดใหม่", draft.MeterStatusMessage);
        // Month 13 and an unknown contract both give null rather than a draft.
        Assert.Null(await bills.GetBillDraftAsync(contract.Id, 2025, 13));
        Assert.Null(await bills.GetBillDraftAsync(contract.Id + 1, 2025, 3));
    }

    [Fact]
    public async Task SecondBillForPeriodRefused_CancelThenCreateReusesTheRow_DeleteOnlyCancelled()
    {
        var contract = await SetupContractAsync();
        var bills = Get<IMonthlyBillService>();
        var first = new MonthlyBill { MonthlyContractId = contract.Id, BillingYear = 2025, BillingMonth = 2, RentAmount = 3000m };
        Assert.True((await bills.CreateAsync(first)).Success);

        var again = new MonthlyBill { MonthlyContractId = contract.Id, BillingYear = 2025, BillingMonth = 2, RentAmount = 2500m };
        // A second bill for the same contract and period is refused while the first is pending.
        Assert.Equal((false, "มีบิลเดือนนี้ของสัญญานี้อยู่แล้ว"), await bills.CreateAsync(again));
        // A pending bill cannot be deleted; it must be cancelled first.
        Assert.Equal((false, "ลบได้เฉพาะบิลที่ยกเลิกแล้ว"), await bills.DeleteAsync(first.Id));
        Assert.True((await bills.CancelAsync(first.Id)).Success);
        // After the cancel, the same create succeeds.
        Assert.True((await bills.CreateAsync(again)).Success);

        var reused = Assert.Single(await bills.GetAllAsync());
        // The cancelled row is reused: same Id, a total of 2500 from the new rent, and back to
        // Pending.
        Assert.Equal((first.Id, 2500m, BillStatus.Pending), (reused.Id, reused.TotalAmount, reused.Status));
        Assert.True((await bills.CancelAsync(first.Id)).Success);
        // Cancelling an already cancelled bill is refused.
        Assert.Equal((false, "ยกเลิกได้เฉพาะบิลที่รอชำระ"), await bills.CancelAsync(first.Id));
        Assert.True((await bills.DeleteAsync(first.Id)).Success);
        Assert.Empty(await bills.GetAllAsync());
    }

    [Fact]
    public async Task Create_RefusesEndedContract_PeriodOutsideContract_AndNegativeAmounts()
    {
        var contract = await SetupContractAsync();
        var bills = Get<IMonthlyBillService>();

        // December 2024 falls before the contract's start on 2025-01-15 and is refused.
        Assert.Equal((false, "เดือนบิลไม่อยู่ในช่วงสัญญา"),
            await bills.CreateAsync(new MonthlyBill { MonthlyContractId = contract.Id, BillingYear = 2024, BillingMonth = 12, RentAmount = 3000m }));
        Assert.Equal((false, "ยอดเงินต้องไม่ติดลบ"),
            await bills.CreateAsync(new MonthlyBill { MonthlyContractId = contract.Id, BillingYear = 2025, BillingMonth = 2, RentAmount = -1m }));
        // Once the contract is ended, create is refused and the contract leaves the billable list.
        Assert.True((await Get<IMonthlyContractService>().EndAsync(contract.Id)).Success);
        Assert.Equal((false, "ออกบิลได้เฉพาะสัญญาที่กำลังเช่า"),
            await bills.CreateAsync(new MonthlyBill { MonthlyContractId = contract.Id, BillingYear = 2025, BillingMonth = 2, RentAmount = 3000m }));
        Assert.Empty(await bills.GetBillableContractsAsync());
    }

    [Fact]
    public async Task Update_RecomputesTotal_OnlyWhilePending()
    {
        var contract = await SetupContractAsync();
        var bills = Get<IMonthlyBillService>();
        var bill = new MonthlyBill { MonthlyContractId = contract.Id, BillingYear = 2025, BillingMonth = 2, RentAmount = 3000m };
        Assert.True((await bills.CreateAsync(bill)).Success);

        var edit = (await bills.GetByIdAsync(bill.Id))!;
        edit.OtherAmount = 120m;
        edit.OtherDescription = "ค่าซ่อม";
        Assert.True((await bills.UpdateAsync(edit)).Success);
        // 3000 rent + 120 other = 3120, recomputed on update.
        Assert.Equal(3120m, (await bills.GetByIdAsync(bill.Id))!.TotalAmount);

        var cancelled = new MonthlyBill { MonthlyContractId = contract.Id, BillingYear = 2025, BillingMonth = 3, RentAmount = 3000m };
        Assert.True((await bills.CreateAsync(cancelled)).Success);
        Assert.True((await bills.CancelAsync(cancelled.Id)).Success);
        // Moving the edit onto March, where a cancelled bill exists, is refused by update, even
        // though create would reuse that cancelled row.
        edit.BillingMonth = 3;
        Assert.Equal((false, "มีบิลเดือนนี้ของสัญญานี้อยู่แล้ว — ตรวจที่รายการบิลหรือเลือกงวดอื่น"), await bills.UpdateAsync(edit));

        Assert.True((await bills.MarkPaidAsync(bill.Id)).Success);
        // Once the bill is paid, any edit is refused.
        Assert.Equal((false, "แก้ไขได้เฉพาะบิลที่รอชำระ"), await bills.UpdateAsync(edit));
    }
}
