/*
 * Values are implicit and zero-based, so the default value is Reserved.
 */
namespace RentApartment.Core.Enums;

public enum BookingStatus
{
    Reserved,
    CheckedIn,
    CheckedOut,
    Cancelled,
}
