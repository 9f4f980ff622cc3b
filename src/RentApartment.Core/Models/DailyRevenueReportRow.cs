/*
 * Immutable record pairing one date with a booking count and an amount.
 */
namespace RentApartment.Core.Models;

public sealed record DailyRevenueReportRow(
    DateOnly Date,
    int BookingCount,
    decimal Amount);
