/*
 * Immutable record pairing a year and month with a bill count and an amount.
 */
namespace RentApartment.Core.Models;

public sealed record MonthlyRevenueReportRow(
    int Year,
    int Month,
    int BillCount,
    decimal Amount);
