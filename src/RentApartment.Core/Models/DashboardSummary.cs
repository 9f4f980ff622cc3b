/*
 * Snapshot of room counts by state, today's check-ins and check-outs, contract and pending bill
 * figures, and revenue for one report month.
 */
namespace RentApartment.Core.Models;

public sealed class DashboardSummary
{
    public int TotalRooms { get; init; }
    public int AvailableRooms { get; init; }
    public int OccupiedRooms { get; init; }
    public int CleaningRooms { get; init; }
    public int MaintenanceRooms { get; init; }
    public int ReservedRooms { get; init; }
    public int TodayCheckIns { get; init; }
    public int TodayCheckOuts { get; init; }
    public int ActiveContracts { get; init; }
    public int PendingMonthlyBills { get; init; }
    public decimal PendingMonthlyBillAmount { get; init; }
    public decimal DailyRevenueThisMonth { get; init; }
    public decimal MonthlyBillRevenueThisMonth { get; init; }
    /// <summary>
    /// Computed on each read rather than stored, so it equals daily plus monthly revenue without a
    /// separate init.
    /// </summary>
    public decimal TotalRevenueThisMonth => DailyRevenueThisMonth + MonthlyBillRevenueThisMonth;
    public int ReportYear { get; init; }
    public int ReportMonth { get; init; }
}
