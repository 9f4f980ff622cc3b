/*
 * Static date-range, overlap, status and fee checks for monthly contracts, where a null end date
 * means open-ended.
 */
using RentApartment.Core.Enums;

namespace RentApartment.Core.Rules;

public static class MonthlyContractRules
{
    public static bool IsValidDateRange(DateOnly startDate, DateOnly? endDate) =>
        !endDate.HasValue || endDate.Value > startDate;

    /// <summary>
    /// Ends are exclusive and a null end becomes DateOnly.MaxValue, so a contract ending 1 February
    /// does not overlap one starting that day.
    /// </summary>
    public static bool RangesOverlap(DateOnly startA, DateOnly? endA, DateOnly startB, DateOnly? endB)
    {
        var effectiveEndA = endA ?? DateOnly.MaxValue;
        var effectiveEndB = endB ?? DateOnly.MaxValue;
        return startA < effectiveEndB && startB < effectiveEndA;
    }

    public static bool IsActiveStatus(ContractStatus status) => status == ContractStatus.Active;

    public static bool CanEdit(ContractStatus status) => status == ContractStatus.Active;

    public static bool AreMonthlyFeesValid(decimal commonAreaFee, decimal parkingFee, decimal garbageFee, decimal otherMonthlyFee) =>
        commonAreaFee >= 0m && parkingFee >= 0m && garbageFee >= 0m && otherMonthlyFee >= 0m;
}
