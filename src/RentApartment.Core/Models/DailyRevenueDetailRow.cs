/*
 * Immutable record of one booking payment, with its paid date and time, room, guest, stay dates
 * and amount.
 */
namespace RentApartment.Core.Models;

public sealed record DailyRevenueDetailRow(
    int BookingId,
    DateOnly PaidDate,
    DateTime PaidAt,
    string RoomNumber,
    string GuestName,
    DateOnly CheckInDate,
    DateOnly CheckOutDate,
    decimal Amount);
