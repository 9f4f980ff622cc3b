/*
 * Values start at 1, so the zero default matches neither type.
 */
namespace RentApartment.Core.Enums;

public enum GuestType
{
    Individual = 1,
    Company = 2,
}
