using RentApartment.Core.Entities;
using RentApartment.Core.Rules;

namespace RentApartment.Data.Services;

public sealed class GuestService
{
    /// <summary>
    /// Copies the guest's id, display name and primary phone onto the booking as a snapshot taken
    /// at validation time.
    /// </summary>
    internal static void ApplySnapshot(DailyBooking booking, Guest guest)
    {
        booking.GuestId = guest.Id;
        booking.GuestName = GuestRules.GetDisplayName(guest);
        booking.GuestPhone = GuestRules.GetPrimaryPhone(guest);
    }
}
