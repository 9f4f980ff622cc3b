using RentApartment.Core.Entities;

namespace RentApartment.Core.Models;

/// <summary>
/// Room occupancy: the overall rate and the room count per status.
/// </summary>
public sealed class OccupancySummary
{
    public int TotalRooms { get; init; }
    public decimal OccupancyRate { get; init; }
    /// <summary>
    /// Defaults to an empty list, so an instance built without rows still yields zero entries
    /// rather than null.
    /// </summary>
    public IReadOnlyList<OccupancyStatusRow> ByStatus { get; init; } = Array.Empty<OccupancyStatusRow>();
}

/// <summary>
/// One guest's rental history: daily bookings, contracts and monthly bills, with their totals.
/// </summary>
public sealed class GuestHistorySummary
{
    public required Guest Guest { get; init; }

    /// <summary>
    /// Counts are set independently of the lists below, so nothing here keeps them equal to the
    /// list lengths.
    /// </summary>
    public int DailyBookingCount { get; init; }
    public int ContractCount { get; init; }
    public int MonthlyBillCount { get; init; }

    public decimal TotalDailyRevenue { get; init; }
    public decimal TotalMonthlyRevenue { get; init; }
    /// <summary>
    /// Computed on each read from the two stored totals, so it cannot drift from them; e.g. daily
    /// 1,500,000 plus monthly 3,000,000 gives 4,500,000.
    /// </summary>
    public decimal TotalRevenue => TotalDailyRevenue + TotalMonthlyRevenue;

    public IReadOnlyList<GuestHistoryBookingItem> DailyBookings { get; init; } = Array.Empty<GuestHistoryBookingItem>();
    public IReadOnlyList<GuestHistoryContractItem> Contracts { get; init; } = Array.Empty<GuestHistoryContractItem>();
    public IReadOnlyList<GuestHistoryBillItem> MonthlyBills { get; init; } = Array.Empty<GuestHistoryBillItem>();
}
