/*
 * Declares operations for daily bookings: reading bookings, listing the rooms offered for daily
 * rent, and checking room availability for a check-in to check-out range. It also moves a booking
 * through creation, update, cancellation, check-in, check-out, payment and deletion. Each change
 * reports a success flag with a message rather than returning the booking.
 */
using RentApartment.Core.Entities;
using RentApartment.Core.Models;

namespace RentApartment.Data.Services;

public interface IDailyBookingService
{
    Task<IReadOnlyList<DailyBooking>> GetAllAsync(CancellationToken cancellationToken = default);
    Task<DailyBooking?> GetByIdAsync(int id, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<Room>> GetDailyRentableRoomsAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// excludeBookingId is optional and defaults to null. It names one booking to leave out of the
    /// availability check, such as a booking being edited.
    /// </summary>
    Task<IReadOnlyList<RoomAvailabilityInfo>> GetRoomAvailabilityAsync(
        DateOnly checkIn,
        DateOnly checkOut,
        int? excludeBookingId = null,
        CancellationToken cancellationToken = default);

    Task<(bool Success, string Message)> CreateAsync(DailyBooking booking, CancellationToken cancellationToken = default);
    Task<(bool Success, string Message)> UpdateAsync(DailyBooking booking, CancellationToken cancellationToken = default);
    Task<(bool Success, string Message)> CancelAsync(int id, CancellationToken cancellationToken = default);
    Task<(bool Success, string Message)> CheckInAsync(int id, CancellationToken cancellationToken = default);
    Task<(bool Success, string Message)> CheckOutAsync(int id, CancellationToken cancellationToken = default);
    Task<(bool Success, string Message)> MarkPaidAsync(int id, CancellationToken cancellationToken = default);
    Task<(bool Success, string Message)> DeleteAsync(int id, CancellationToken cancellationToken = default);
}
