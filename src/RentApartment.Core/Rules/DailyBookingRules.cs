namespace RentApartment.Core.Rules;

public static class DailyBookingRules
{
    /// <summary>
    /// Check-out must fall after check-in, so a stay has at least one night.
    /// </summary>
    public static bool IsValidDateRange(DateOnly checkIn, DateOnly checkOut) => checkOut > checkIn;

    /// <summary>
    /// Whole days between check-in and check-out; a reversed range counts as zero nights.
    /// </summary>
    public static int CountNights(DateOnly checkIn, DateOnly checkOut) =>
        Math.Max(0, checkOut.DayNumber - checkIn.DayNumber);
}
