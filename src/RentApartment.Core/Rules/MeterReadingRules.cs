namespace RentApartment.Core.Rules;

public static class MeterReadingRules
{
    /// <summary>
    /// A reading period uses the same year and month range as a billing month.
    /// </summary>
    public static bool IsValidPeriod(int year, int month) => MonthlyBillRules.IsValidBillingMonth(year, month);

    /// <summary>
    /// No reading may be negative, and a meter never runs backwards, so each current reading must
    /// be at least its previous one.
    /// </summary>
    public static bool IsValidReadings(
        decimal waterPrevious,
        decimal waterCurrent,
        decimal electricPrevious,
        decimal electricCurrent) =>
        waterPrevious >= 0m && waterCurrent >= 0m && electricPrevious >= 0m && electricCurrent >= 0m
        && waterCurrent >= waterPrevious && electricCurrent >= electricPrevious;

    public static decimal CalculateUsage(decimal previous, decimal current) => current - previous;

    /// <summary>
    /// Units times the rate, rounded to 2 places, e.g. 12.5 units at 18 gives 225.
    /// </summary>
    public static decimal CalculateCharge(decimal units, decimal rate) => Math.Round(units * rate, 2);

    /// <summary>
    /// January goes back to December of the year before.
    /// </summary>
    public static (int Year, int Month) GetPreviousMonth(int year, int month) =>
        month == 1 ? (year - 1, 12) : (year, month - 1);
}
