/*
 * Read-only queries that build the dashboard summary, today's check-in/check-out list, occupancy
 * figures, and daily and monthly revenue reports from rooms, daily bookings, monthly contracts and
 * monthly bills. Every query uses AsNoTracking, and each method awaits its queries one after
 * another on the shared context. "Today" and report days are local dates, but PaidAt is compared
 * against local-day or local-month bounds converted to UTC, and converted back with ToLocalTime
 * for grouping and display. Daily booking amounts come from DailyBillDisplay.GetTotalAmount, run
 * in memory on loaded entities, while monthly bill amounts use the stored TotalAmount.
 */
using Microsoft.EntityFrameworkCore;
using RentApartment.Core.Display;
using RentApartment.Core.Entities;
using RentApartment.Core.Enums;
using RentApartment.Core.Models;

namespace RentApartment.Data.Services;

/// <summary>
/// Stateless apart from the injected context, so its lifetime follows the DbContext it receives.
/// </summary>
public sealed class DashboardService : IDashboardService
{
    private readonly RentApartmentDbContext _db;

    public DashboardService(RentApartmentDbContext db) => _db = db;

    /// <summary>
    /// Queries run sequentially because one DbContext cannot run two operations at once; the report
    /// period is the current local year and month.
    /// </summary>
    public async Task<DashboardSummary> GetSummaryAsync(CancellationToken cancellationToken = default)
    {
        var today = DateOnly.FromDateTime(DateTime.Now);
        var year = today.Year;
        var month = today.Month;

        // Grouping in the database returns one row per status that has rooms, so statuses with no
        // rooms are absent and RoomCount below falls back to 0.
        var roomCounts = await _db.Rooms.AsNoTracking()
            .GroupBy(r => r.Status)
            .Select(g => new { Status = g.Key, Count = g.Count() })
            .ToListAsync(cancellationToken);

        var totalRooms = roomCounts.Sum(x => x.Count);

        // Any booking status except Cancelled counts as a check-in or check-out for today.
        var todayCheckIns = await _db.DailyBookings.AsNoTracking()
            .CountAsync(b => b.CheckInDate == today && b.Status != BookingStatus.Cancelled, cancellationToken);

        var todayCheckOuts = await _db.DailyBookings.AsNoTracking()
            .CountAsync(b => b.CheckOutDate == today && b.Status != BookingStatus.Cancelled, cancellationToken);

        var activeContracts = await _db.MonthlyContracts.AsNoTracking()
            .CountAsync(c => c.Status == ContractStatus.Active, cancellationToken);

        // Grouping on a constant key gets the count and sum in one query; with no pending bills
        // there is no group, FirstOrDefault yields null, and both fields become 0.
        var pendingAgg = await _db.MonthlyBills.AsNoTracking()
            .Where(b => b.Status == BillStatus.Pending)
            .GroupBy(_ => 1)
            .Select(g => new { Count = g.Count(), Amount = g.Sum(b => b.TotalAmount) })
            .FirstOrDefaultAsync(cancellationToken);

        // Monthly bill revenue is chosen by billing period, not by when it was paid, unlike daily
        // revenue below, which uses PaidAt.
        var monthlyPaid = await _db.MonthlyBills.AsNoTracking()
            .Where(b => b.Status == BillStatus.Paid && b.BillingYear == year && b.BillingMonth == month)
            .SumAsync(b => b.TotalAmount, cancellationToken);

        // The local month is turned into a half-open UTC range, so a payment at local midnight on
        // the 1st of next month falls outside it.
        var (monthStartUtc, monthEndUtc) = GetLocalMonthUtcRange(year, month);
        var dailyPaidBookings = await _db.DailyBookings.AsNoTracking()
            .Include(b => b.Room)
            .Where(b => b.PaidAt >= monthStartUtc && b.PaidAt < monthEndUtc && b.Status != BookingStatus.Cancelled)
            .ToListAsync(cancellationToken);
        // Totals are summed in memory because GetTotalAmount is a C# method applied to each loaded
        // booking.
        var dailyPaid = dailyPaidBookings.Sum(DailyBillDisplay.GetTotalAmount);

        int RoomCount(RoomStatus status)
            => roomCounts.FirstOrDefault(x => x.Status == status)?.Count ?? 0;

        return new DashboardSummary
        {
            TotalRooms = totalRooms,
            AvailableRooms = RoomCount(RoomStatus.Available),
            OccupiedRooms = RoomCount(RoomStatus.Occupied),
            CleaningRooms = RoomCount(RoomStatus.Cleaning),
            MaintenanceRooms = RoomCount(RoomStatus.Maintenance),
            ReservedRooms = RoomCount(RoomStatus.Reserved),
            TodayCheckIns = todayCheckIns,
            TodayCheckOuts = todayCheckOuts,
            ActiveContracts = activeContracts,
            PendingMonthlyBills = pendingAgg?.Count ?? 0,
            PendingMonthlyBillAmount = pendingAgg?.Amount ?? 0,
            DailyRevenueThisMonth = dailyPaid,
            MonthlyBillRevenueThisMonth = monthlyPaid,
            ReportYear = year,
            ReportMonth = month,
        };
    }

    /// <summary>
    /// Check-ins come first, then check-outs, each sorted by room number; a booking with both dates
    /// today appears in both parts.
    /// </summary>
    public async Task<IReadOnlyList<DashboardTodayActivityItem>> GetTodayActivityAsync(
        CancellationToken cancellationToken = default)
    {
        var today = DateOnly.FromDateTime(DateTime.Now);

        var checkInBookings = await _db.DailyBookings.AsNoTracking()
            .Include(b => b.Room)
            .Where(b => b.CheckInDate == today && b.Status != BookingStatus.Cancelled)
            .OrderBy(b => b.Room.RoomNumber)
            .ToListAsync(cancellationToken);

        var checkOutBookings = await _db.DailyBookings.AsNoTracking()
            .Include(b => b.Room)
            .Where(b => b.CheckOutDate == today && b.Status != BookingStatus.Cancelled)
            .OrderBy(b => b.Room.RoomNumber)
            .ToListAsync(cancellationToken);

        // The first argument tags the row's kind as "checkin" or "checkout".
        var checkIns = checkInBookings.Select(b => new DashboardTodayActivityItem(
            "checkin",
            b.Room.RoomNumber,
            b.GuestName,
            b.CheckInDate,
            EnumLabels.GetBookingStatus(b.Status))).ToList();

        var checkOuts = checkOutBookings.Select(b => new DashboardTodayActivityItem(
            "checkout",
            b.Room.RoomNumber,
            b.GuestName,
            b.CheckOutDate,
            EnumLabels.GetBookingStatus(b.Status))).ToList();

        return checkIns.Concat(checkOuts).ToList();
    }

    public async Task<IReadOnlyList<DailyRevenueReportRow>> GetDailyRevenueReportAsync(
        DateOnly from,
        DateOnly to,
        CancellationToken cancellationToken = default)
    {
        // Reversed bounds are swapped, so callers may pass the dates in either order.
        if (to < from)
            (from, to) = (to, from);

        var fromUtc = from.ToDateTime(TimeOnly.MinValue, DateTimeKind.Local).ToUniversalTime();
        // The end bound is local midnight after the last day, making the range inclusive of whole
        // days; from = to = the 2nd covers the 2nd from 00:00 to 24:00 local.
        var toUtc = to.AddDays(1).ToDateTime(TimeOnly.MinValue, DateTimeKind.Local).ToUniversalTime();

        var bookings = await _db.DailyBookings.AsNoTracking()
            .Include(b => b.Room)
            .Where(b => b.PaidAt >= fromUtc && b.PaidAt < toUtc && b.Status != BookingStatus.Cancelled)
            .ToListAsync(cancellationToken);

        // PaidAt! holds because SQL comparisons against NULL are never true, so unpaid bookings
        // are filtered out; days without payments produce no row.
        return bookings
            .GroupBy(b => DateOnly.FromDateTime(b.PaidAt!.Value.ToLocalTime()))
            .OrderBy(g => g.Key)
            .Select(g => new DailyRevenueReportRow(
                g.Key,
                g.Count(),
                g.Sum(DailyBillDisplay.GetTotalAmount)))
            .ToList();
    }

    public async Task<IReadOnlyList<MonthlyRevenueReportRow>> GetMonthlyRevenueReportAsync(
        DateOnly fromMonth,
        DateOnly toMonth,
        CancellationToken cancellationToken = default)
    {
        // Only year and month matter; for example, March 2024 becomes 202403 and the day part is
        // ignored.
        var fromKey = YearMonthKey(fromMonth.Year, fromMonth.Month);
        var toKey = YearMonthKey(toMonth.Year, toMonth.Month);
        if (toKey < fromKey)
        {
            (fromKey, toKey) = (toKey, fromKey);
            (fromMonth, toMonth) = (toMonth, fromMonth);
        }

        // All paid bills are loaded and the month range is applied in memory using the computed
        // key.
        var bills = await _db.MonthlyBills.AsNoTracking()
            .Where(b => b.Status == BillStatus.Paid)
            .ToListAsync(cancellationToken);

        return bills
            .Where(b =>
            {
                var key = YearMonthKey(b.BillingYear, b.BillingMonth);
                return key >= fromKey && key <= toKey;
            })
            .GroupBy(b => new { b.BillingYear, b.BillingMonth })
            .OrderBy(g => g.Key.BillingYear)
            .ThenBy(g => g.Key.BillingMonth)
            .Select(g => new MonthlyRevenueReportRow(
                g.Key.BillingYear,
                g.Key.BillingMonth,
                g.Count(),
                g.Sum(b => b.TotalAmount)))
            .ToList();
    }

    /// <summary>
    /// Rows are newest payment first, with ties broken by room number.
    /// </summary>
    public async Task<IReadOnlyList<DailyRevenueDetailRow>> GetDailyRevenueDetailReportAsync(
        DateOnly from,
        DateOnly to,
        CancellationToken cancellationToken = default)
    {
        if (to < from)
            (from, to) = (to, from);

        var fromUtc = from.ToDateTime(TimeOnly.MinValue, DateTimeKind.Local).ToUniversalTime();
        var toUtc = to.AddDays(1).ToDateTime(TimeOnly.MinValue, DateTimeKind.Local).ToUniversalTime();

        var bookings = await _db.DailyBookings.AsNoTracking()
            .Include(b => b.Room)
            .Where(b => b.PaidAt >= fromUtc && b.PaidAt < toUtc && b.Status != BookingStatus.Cancelled)
            .OrderByDescending(b => b.PaidAt)
            .ThenBy(b => b.Room.RoomNumber)
            .ToListAsync(cancellationToken);

        // Both the paid date and the paid timestamp are in local time, so a late-evening UTC
        // payment can land on the next local day.
        return bookings.Select(b => new DailyRevenueDetailRow(
                b.Id,
                DateOnly.FromDateTime(b.PaidAt!.Value.ToLocalTime()),
                b.PaidAt.Value.ToLocalTime(),
                b.Room.RoomNumber,
                b.GuestName,
                b.CheckInDate,
                b.CheckOutDate,
                DailyBillDisplay.GetTotalAmount(b)))
            .ToList();
    }

    public async Task<IReadOnlyList<MonthlyRevenueDetailRow>> GetMonthlyRevenueDetailReportAsync(
        DateOnly fromMonth,
        DateOnly toMonth,
        CancellationToken cancellationToken = default)
    {
        var fromKey = YearMonthKey(fromMonth.Year, fromMonth.Month);
        var toKey = YearMonthKey(toMonth.Year, toMonth.Month);
        if (toKey < fromKey)
            (fromKey, toKey) = (toKey, fromKey);

        // Contract and its room are loaded for the room number and tenant name in each row.
        var bills = await _db.MonthlyBills.AsNoTracking()
            .Include(b => b.MonthlyContract).ThenInclude(c => c.Room)
            .Where(b => b.Status == BillStatus.Paid)
            .ToListAsync(cancellationToken);

        return bills
            .Where(b =>
            {
                var key = YearMonthKey(b.BillingYear, b.BillingMonth);
                return key >= fromKey && key <= toKey;
            })
            .OrderByDescending(b => b.BillingYear)
            .ThenByDescending(b => b.BillingMonth)
            .ThenBy(b => b.MonthlyContract.Room.RoomNumber)
            .Select(b => new MonthlyRevenueDetailRow(
                b.Id,
                b.BillingYear,
                b.BillingMonth,
                b.MonthlyContract.Room.RoomNumber,
                b.MonthlyContract.TenantName,
                b.PaidAt?.ToLocalTime(),
                b.TotalAmount))
            .ToList();
    }

    public async Task<OccupancySummary> GetOccupancySummaryAsync(CancellationToken cancellationToken = default)
    {
        var roomCounts = await _db.Rooms.AsNoTracking()
            .GroupBy(r => r.Status)
            .Select(g => new { Status = g.Key, Count = g.Count() })
            .ToListAsync(cancellationToken);

        var total = roomCounts.Sum(x => x.Count);
        var occupied = roomCounts.FirstOrDefault(x => x.Status == RoomStatus.Occupied)?.Count ?? 0;
        // Rate is occupied rooms as a percentage rounded to one decimal: 7 of 20 gives 35.0, 1 of
        // 3 gives 33.3; with no rooms it is 0.
        var occupancyRate = total > 0
            ? Math.Round((occupied * 100m) / total, 1)
            : 0;

        // Every RoomStatus value is checked, zero-count statuses are dropped, and the rest are
        // sorted by count; each percent is rounded on its own, so they need not add up to exactly
        // 100.
        var byStatus = Enum.GetValues<RoomStatus>()
            .Select(status =>
            {
                var count = roomCounts.FirstOrDefault(x => x.Status == status)?.Count ?? 0;
                var percent = total > 0 ? Math.Round((count * 100m) / total, 1) : 0;
                return new OccupancyStatusRow((int)status, EnumLabels.GetRoomStatus(status), count, percent);
            })
            .Where(r => r.Count > 0)
            .OrderByDescending(r => r.Count)
            .ToList();

        return new OccupancySummary
        {
            TotalRooms = total,
            OccupancyRate = occupancyRate,
            ByStatus = byStatus,
        };
    }

    /// <summary>
    /// AddMonths rolls December into January of the next year; the UTC conversion uses the local
    /// time zone offset in effect at each bound.
    /// </summary>
    private static (DateTime StartUtc, DateTime EndUtc) GetLocalMonthUtcRange(int year, int month)
    {
        var startLocal = new DateTime(year, month, 1, 0, 0, 0, DateTimeKind.Local);
        var endLocal = startLocal.AddMonths(1);
        return (startLocal.ToUniversalTime(), endLocal.ToUniversalTime());
    }

    /// <summary>
    /// Integer order matches calendar order for months 1–12: December 2024 is 202412, below January
    /// 2025 at 202501.
    /// </summary>
    private static int YearMonthKey(int year, int month) => year * 100 + month;
}
