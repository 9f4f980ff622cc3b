/*
 * Tests MonthlyContractRules. A date range must end after its start or have no end, and ranges are
 * compared as half-open intervals in which a null end never stops. Fees must not be negative, and
 * only an Active contract can be edited or counts as active.
 */
using RentApartment.Core.Enums;
using RentApartment.Core.Rules;

namespace RentApartment.Tests.Core;

public sealed class MonthlyContractRulesTests
{
    private static readonly DateOnly March1 = new(2024, 3, 1);

    [Fact]
    public void IsValidDateRange_NeedsEndAfterStart_OrNoEnd()
    {
        Assert.True(MonthlyContractRules.IsValidDateRange(March1, null));
        Assert.True(MonthlyContractRules.IsValidDateRange(March1, March1.AddDays(1)));
        Assert.False(MonthlyContractRules.IsValidDateRange(March1, March1));
        Assert.False(MonthlyContractRules.IsValidDateRange(March1, March1.AddDays(-1)));
    }

    [Fact]
    public void RangesOverlap_IsHalfOpen_AndOpenEndedRunsForever()
    {
        var feb1 = new DateOnly(2024, 2, 1);

        // A range ending on the day another begins does not overlap it, because the end day is
        // excluded.
        Assert.False(MonthlyContractRules.RangesOverlap(feb1, March1, March1, null));
        Assert.True(MonthlyContractRules.RangesOverlap(feb1, March1.AddDays(1), March1, null));
        // An open-ended range that starts earlier overlaps any later closed range.
        Assert.True(MonthlyContractRules.RangesOverlap(feb1, null, new DateOnly(2030, 1, 1), new DateOnly(2030, 2, 1)));
        Assert.False(MonthlyContractRules.RangesOverlap(March1, null, feb1, March1));
    }

    [Fact]
    public void FeesAndStatus_Rules()
    {
        Assert.True(MonthlyContractRules.AreMonthlyFeesValid(0m, 0m, 0m, 0m));
        Assert.False(MonthlyContractRules.AreMonthlyFeesValid(0m, -1m, 0m, 0m));
        Assert.False(MonthlyContractRules.AreMonthlyFeesValid(0m, 0m, 0m, -1m));
        Assert.True(MonthlyContractRules.CanEdit(ContractStatus.Active) && MonthlyContractRules.IsActiveStatus(ContractStatus.Active));
        Assert.False(MonthlyContractRules.CanEdit(ContractStatus.Ended) || MonthlyContractRules.IsActiveStatus(ContractStatus.Terminated));
    }
}
