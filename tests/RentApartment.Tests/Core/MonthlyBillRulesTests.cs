/*
 * Tests MonthlyBillRules, the static checks behind monthly billing. They cover the allowed years
 * and months, the first and last day of a period and whether a contract covers a month. They also
 * cover the bill total, which BillStatus allows which action, and that no charge is negative. The
 * Contract helper builds a MonthlyContract with only a tenant name and dates.
 */
using RentApartment.Core.Entities;
using RentApartment.Core.Enums;
using RentApartment.Core.Rules;

namespace RentApartment.Tests.Core;

public sealed class MonthlyBillRulesTests
{
    private static MonthlyContract Contract(DateOnly start, DateOnly? end = null) =>
        new() { TenantName = "ผู้เช่า", StartDate = start, EndDate = end };

    [Theory]
    [InlineData(2000, 1, true)]
    [InlineData(2100, 12, true)]
    [InlineData(1999, 12, false)]
    [InlineData(2101, 1, false)]
    [InlineData(2024, 0, false)]
    [InlineData(2024, 13, false)]
    public void IsValidBillingMonth_AcceptsYears2000To2100AndMonths1To12(int year, int month, bool valid)
    {
        Assert.Equal(valid, MonthlyBillRules.IsValidBillingMonth(year, month));
    }

    [Fact]
    public void Period_RunsFromFirstToLastDay_FebruaryOfLeapYearIncluded()
    {
        // The period end is the last calendar day of the month, so February gives 29 in a leap
        // year and 28 otherwise.
        Assert.Equal(new DateOnly(2024, 2, 1), MonthlyBillRules.GetPeriodStart(2024, 2));
        Assert.Equal(new DateOnly(2024, 2, 29), MonthlyBillRules.GetPeriodEnd(2024, 2));
        Assert.Equal(new DateOnly(2023, 2, 28), MonthlyBillRules.GetPeriodEnd(2023, 2));
        Assert.Equal(new DateOnly(2024, 12, 31), MonthlyBillRules.GetPeriodEnd(2024, 12));
    }

    [Fact]
    public void Coverage_CountsAnyDayOfTheMonth_AndOpenEndedContracts()
    {
        // The contract starts on the 20th and ends on the 2nd, so March and June each share at
        // least one day with it and count as covered.
        var midMonth = Contract(new DateOnly(2024, 3, 20), new DateOnly(2024, 6, 2));

        Assert.True(MonthlyBillRules.ContractCoversBillingPeriod(midMonth, 2024, 3));
        Assert.True(MonthlyBillRules.ContractCoversBillingPeriod(midMonth, 2024, 6));
        Assert.False(MonthlyBillRules.ContractCoversBillingPeriod(midMonth, 2024, 2));
        Assert.False(MonthlyBillRules.ContractCoversBillingPeriod(midMonth, 2024, 7));
        // End dates are exclusive: a contract ending on 1 June last runs on 31 May.
        Assert.False(MonthlyBillRules.ContractCoversBillingPeriod(Contract(new DateOnly(2024, 3, 20), new DateOnly(2024, 6, 1)), 2024, 6));
        // With no end date, the contract covers any later month.
        Assert.True(MonthlyBillRules.ContractCoversBillingPeriod(Contract(new DateOnly(2024, 3, 1)), 2030, 1));
        // An invalid month gives false, not an exception.
        Assert.False(MonthlyBillRules.ContractCoversBillingPeriod(Contract(new DateOnly(2024, 3, 1)), 2024, 13));
    }

    [Fact]
    public void CalculateTotal_AddsEveryCharge_NullOtherCountsAsZero()
    {
        var bill = new MonthlyBill
        {
            RentAmount = 3000m, CommonAreaAmount = 200m, ParkingAmount = 100m, GarbageAmount = 20m,
            OtherMonthlyAmount = 30m, WaterAmount = 150m, ElectricAmount = 400m,
        };

        // 3000 + 200 + 100 + 20 + 30 + 150 + 400 = 3900 while OtherAmount is null; setting it to
        // 50 gives 3950.
        Assert.Equal(3900m, MonthlyBillRules.CalculateTotal(bill));
        bill.OtherAmount = 50m;
        Assert.Equal(3950m, MonthlyBillRules.CalculateTotal(bill));
    }

    [Theory]
    [InlineData(BillStatus.Pending, true, false)]
    [InlineData(BillStatus.Paid, false, false)]
    [InlineData(BillStatus.Cancelled, false, true)]
    public void StatusTransitions_OnlyPendingChanges_OnlyCancelledIsDeleted(BillStatus status, bool pendingActions, bool delete)
    {
        Assert.Equal(pendingActions, MonthlyBillRules.CanEdit(status));
        Assert.Equal(pendingActions, MonthlyBillRules.CanMarkPaid(status));
        Assert.Equal(pendingActions, MonthlyBillRules.CanCancel(status));
        Assert.Equal(delete, MonthlyBillRules.CanDelete(status));
    }

    [Fact]
    public void AreAmountsValid_RefusesAnyNegativeCharge()
    {
        Assert.True(MonthlyBillRules.AreAmountsValid(new MonthlyBill { RentAmount = 0m }));
        Assert.False(MonthlyBillRules.AreAmountsValid(new MonthlyBill { RentAmount = 100m, WaterAmount = -1m }));
        Assert.False(MonthlyBillRules.AreAmountsValid(new MonthlyBill { RentAmount = 100m, OtherAmount = -0.01m }));
        // This overload takes the charges one by one, with a nullable last one; a single -5 among
        // zeros fails.
        Assert.False(MonthlyBillRules.AreAmountsValid(0m, 0m, 0m, -5m, 0m, 0m, 0m, null));
    }
}
