/*
 * Declares the read-only queries behind the dashboard and reports. They cover an overall summary,
 * today's activity items, an occupancy summary, and daily and monthly revenue reports. Each
 * revenue report comes in a totals-row form and a detail-row form.
 */
using RentApartment.Core.Models;

namespace RentApartment.Data.Services;

public interface IDashboardService
{
    Task<DashboardSummary> GetSummaryAsync(CancellationToken cancellationToken = default);
    Task<IReadOnlyList<DashboardTodayActivityItem>> GetTodayActivityAsync(CancellationToken cancellationToken = default);

    Task<IReadOnlyList<DailyRevenueReportRow>> GetDailyRevenueReportAsync(
        DateOnly from,
        DateOnly to,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The month range is passed as DateOnly values, so each month is given as a date inside it.
    /// </summary>
    Task<IReadOnlyList<MonthlyRevenueReportRow>> GetMonthlyRevenueReportAsync(
        DateOnly fromMonth,
        DateOnly toMonth,
        CancellationToken cancellationToken = default);

    Task<IReadOnlyList<DailyRevenueDetailRow>> GetDailyRevenueDetailReportAsync(
        DateOnly from,
        DateOnly to,
        CancellationToken cancellationToken = default);

    Task<IReadOnlyList<MonthlyRevenueDetailRow>> GetMonthlyRevenueDetailReportAsync(
        DateOnly fromMonth,
        DateOnly toMonth,
        CancellationToken cancellationToken = default);

    Task<OccupancySummary> GetOccupancySummaryAsync(
        CancellationToken cancellationToken = default);
}
