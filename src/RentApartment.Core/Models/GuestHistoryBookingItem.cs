/*
 * Immutable record for one booking in a guest's history; PaidAt is nullable, so it may carry no
 * payment time.
 */
using RentApartment.Core.Enums;

namespace RentApartment.Core.Models;

public sealed record GuestHistoryBookingItem(
    int Id,
    string RoomNumber,
    DateOnly CheckInDate,
    DateOnly CheckOutDate,
    BookingStatus Status,
    decimal Amount,
    DateTime? PaidAt);
