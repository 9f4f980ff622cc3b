/*
 * Daily stay in one room between a check-in and a check-out date, with its status, optional
 * payment amount and time, and vehicle details.
 */
using RentApartment.Core.Enums;

namespace RentApartment.Core.Entities;

public sealed class DailyBooking : EntityBase
{
    public int RoomId { get; set; }
    public Room? Room { get; set; }

    /// <summary>
    /// Nullable, so a booking can be taken by name without a linked Guest record. GuestName is
    /// required either way.
    /// </summary>
    public int? GuestId { get; set; }
    public Guest? Guest { get; set; }
    public required string GuestName { get; set; }
    public string? GuestPhone { get; set; }

    public string? VehiclePlate { get; set; }

    public VehicleType? VehicleType { get; set; }

    public DateOnly CheckInDate { get; set; }
    public DateOnly CheckOutDate { get; set; }

    public BookingStatus Status { get; set; }

    public decimal? TotalAmount { get; set; }

    public DateTime? PaidAt { get; set; }

    public string? Notes { get; set; }
}
