/*
 * Values start at 1, so the zero default matches no mode.
 */
namespace RentApartment.Core.Enums;

public enum RentalMode
{
    DailyOnly = 1,
    MonthlyOnly = 2,
    Both = 3,
}
