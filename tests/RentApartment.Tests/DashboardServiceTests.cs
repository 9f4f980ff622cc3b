/*
 * Runs IDashboardService over one shared seeded scene: four rooms with a paid checked-in stay, a
 * reserved stay leaving today, a monthly contract with one paid bill this month and one pending
 * bill next month, and one free room. The tests read the summary counts and revenue, today's
 * check-in and check-out list, the daily and monthly revenue reports with their detail rows, and
 * the occupancy breakdown. All of the expected numbers follow from that seed, so changing
 * SeedActivityAsync means changing every assertion here.
 */
using RentApartment.Core.Entities;
using RentApartment.Core.Enums;
using RentApartment.Data.Services;
using RentApartment.Tests.Support;

namespace RentApartment.Tests;

public sealed class DashboardServiceTests : DatabaseTest
{
    /// <summary>
    /// This is the date part of DateTime.Now, the same day that DateTime.Today gives in the other
    /// test files.
    /// </summary>
    private static readonly DateOnly Today = DateOnly.FromDateTime(DateTime.Now);
    /// <summary>
    /// The first day of the current month, used as the contract start and as the base for the bill
    /// periods.
    /// </summary>
    private static readonly DateOnly MonthStart = new(Today.Year, Today.Month, 1);

    /// <summary>
    /// Four rooms: a paid stay checked in today (1200), a reserved stay leaving today, a monthly
    /// contract with a paid bill this month (3000) and a pending one next month (3000), one free room.
    /// </summary>
    private async Task SeedActivityAsync()
    {
        var property = await SeedPropertyAsync();
        var guest = await AddGuestAsync();
        var daily = await AddRoomAsync(property.Id, "101", dailyRate: 600m);
        var leaving = await AddRoomAsync(property.Id, "102", dailyRate: 600m);
        var monthly = await AddRoomAsync(property.Id, "201");
        await AddRoomAsync(property.Id, "301");
        var bookings = Get<IDailyBookingService>();
        // Booked from today, then checked in and paid; its 1200 becomes this month's daily revenue
        // and today's one check-in.
        var stay = await BookAsync(daily.Id, guest.Id, Today);
        Assert.True((await bookings.CheckInAsync(stay.Id)).Success);
        Assert.True((await bookings.MarkPaidAsync(stay.Id)).Success);
        // One night from yesterday, so it checks out today, but it is never checked in.
        await BookAsync(leaving.Id, guest.Id, Today.AddDays(-1), nights: 1);
        var contract = await AddContractAsync(monthly.Id, guest.Id, MonthStart);
        var bills = Get<IMonthlyBillService>();
        var paid = new MonthlyBill { MonthlyContractId = contract.Id, BillingYear = Today.Year, BillingMonth = Today.Month, RentAmount = 3000m };
        Assert.True((await bills.CreateAsync(paid)).Success);
        Assert.True((await bills.MarkPaidAsync(paid.Id)).Success);
        // Next month's bill stays pending, so it counts toward the pending totals and not toward
        // this month's revenue.
        var next = MonthStart.AddMonths(1);
        Assert.True((await bills.CreateAsync(new MonthlyBill { MonthlyContractId = contract.Id, BillingYear = next.Year, BillingMonth = next.Month, RentAmount = 3000m })).Success);
    }

    [Fact]
    public async Task SummaryJob_CountsRoomsActivityAndThisMonthsRevenue()
    {
        await SeedActivityAsync();

        var summary = await Get<IDashboardService>().GetSummaryAsync();

        // Room 101, checked in, and room 201, under contract, count as occupied. Room 102, only
        // reserved, and room 301 count as available, so 4 = 2 + 2.
        Assert.Equal((4, 2, 2), (summary.TotalRooms, summary.AvailableRooms, summary.OccupiedRooms));
        Assert.Equal((1, 1, 1), (summary.TodayCheckIns, summary.TodayCheckOuts, summary.ActiveContracts));
        Assert.Equal((1, 3000m), (summary.PendingMonthlyBills, summary.PendingMonthlyBillAmount));
        // 1200 daily + 3000 monthly = 4200; the pending 3000 for next month is left out.
        Assert.Equal((1200m, 3000m, 4200m), (summary.DailyRevenueThisMonth, summary.MonthlyBillRevenueThisMonth, summary.TotalRevenueThisMonth));
        Assert.Equal((Today.Year, Today.Month), (summary.ReportYear, summary.ReportMonth));
    }

    [Fact]
    public async Task TodayActivity_ListsCheckInsThenCheckOuts()
    {
        await SeedActivityAsync();

        var activity = await Get<IDashboardService>().GetTodayActivityAsync();

        // Check-ins come before check-outs. Room 102 keeps its reserved label because it was never
        // checked in.
        Assert.Equal([("checkin", "101", "เช็คอินแล้ว"), ("checkout", "102", "จองแล้ว")], activity.Select(a => (a.ActivityType, a.RoomNumber, a.StatusLabel)));
    }

    [Fact]
    public async Task RevenueReports_DailyAndMonthlyWithDetails()
    {
        await SeedActivityAsync();
        var dashboard = Get<IDashboardService>();

        // The range is given end first and still returns today's row, so the order of the two
        // dates does not matter.
        var daily = Assert.Single(await dashboard.GetDailyRevenueReportAsync(Today.AddDays(1), Today.AddDays(-1)));
        var dailyDetail = Assert.Single(await dashboard.GetDailyRevenueDetailReportAsync(Today, Today));
        // Months are also given end first; only the current month has a paid bill, so there is one
        // row.
        var monthly = Assert.Single(await dashboard.GetMonthlyRevenueReportAsync(MonthStart.AddMonths(1), MonthStart.AddMonths(-1)));
        var monthlyDetail = Assert.Single(await dashboard.GetMonthlyRevenueDetailReportAsync(MonthStart, MonthStart));

        Assert.Equal(new(Today, 1, 1200m), daily);
        Assert.Equal(("101", "สมชาย ใจดี", 1200m), (dailyDetail.RoomNumber, dailyDetail.GuestName, dailyDetail.Amount));
        Assert.Equal(new(Today.Year, Today.Month, 1, 3000m), monthly);
        Assert.Equal(("201", "สมชาย ใจดี", 3000m), (monthlyDetail.RoomNumber, monthlyDetail.TenantName, monthlyDetail.Amount));
        // A range lying wholly in the future has no paid stays and returns an empty list.
        Assert.Empty(await dashboard.GetDailyRevenueReportAsync(Today.AddDays(1), Today.AddDays(5)));
    }

    [Fact]
    public async Task Occupancy_RateAndRowsByStatus_ZeroWithoutRooms()
    {
        // Read before seeding, so it sees an empty database.
        var empty = await Get<IDashboardService>().GetOccupancySummaryAsync();
        await SeedActivityAsync();

        var occupancy = await Get<IDashboardService>().GetOccupancySummaryAsync();

        // 2 occupied rooms out of 4 give 50.0.
        Assert.Equal((4, 50.0m), (occupancy.TotalRooms, occupancy.OccupancyRate));
        // Only statuses that have rooms appear, each as 2 of 4, or 50.0 percent; reserved room 102
        // is counted under the free label.
        Assert.Equal([("ว่าง", 2, 50.0m), ("มีผู้พัก", 2, 50.0m)], occupancy.ByStatus.Select(r => (r.StatusLabel, r.Count, r.Percentage)));
        Assert.Equal((0, 0m), (empty.TotalRooms, empty.OccupancyRate));
        // With no rooms the rate is 0 and there are no rows, so no division by zero takes place.
        Assert.Empty(empty.ByStatus);
    }
}
