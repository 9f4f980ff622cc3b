/*
 * Static rules for monthly bills: billing-month validation, a month's first and last days, whether
 * a contract covers a month, bill totals, amount checks, and which status permits which action.
 * Each MonthlyBill overload unpacks the bill's amounts and defers to the raw-amount overload.
 */
using RentApartment.Core.Entities;
using RentApartment.Core.Enums;

namespace RentApartment.Core.Rules;

public static class MonthlyBillRules
{
    public static bool IsValidBillingMonth(int year, int month) =>
        year >= 2000 && year <= 2100 && month >= 1 && month <= 12;

    public static DateOnly GetPeriodStart(int year, int month) => new(year, month, 1);

    /// <summary>
    /// Steps to the first of the next month and back one day, so February 2024 gives 2024-02-29 and
    /// April gives the 30th.
    /// </summary>
    public static DateOnly GetPeriodEnd(int year, int month) =>
        new DateOnly(year, month, 1).AddMonths(1).AddDays(-1);

    public static bool ContractCoversBillingPeriod(MonthlyContract contract, int year, int month)
    {
        // Runs first because building a DateOnly with month 0 or 13 would throw; an invalid month
        // just reports no coverage.
        if (!IsValidBillingMonth(year, month))
        {
            return false;
        }

        var periodStart = GetPeriodStart(year, month);
        var periodEnd = GetPeriodEnd(year, month);

        // A contract starting anywhere inside the month still covers it, e.g. a start of 15 March
        // covers March because it is not after 31 March.
        if (contract.StartDate > periodEnd)
        {
            return false;
        }

        // When EndDate is null the contract is open-ended and covers every month from its start
        // onward. EndDate is exclusive, so a contract ending on the 1st does not cover that month.
        if (contract.EndDate.HasValue && contract.EndDate.Value <= periodStart)
        {
            return false;
        }

        return true;
    }

    public static decimal CalculateTotal(MonthlyBill bill) =>
        CalculateTotal(
            bill.RentAmount,
            bill.CommonAreaAmount,
            bill.ParkingAmount,
            bill.GarbageAmount,
            bill.OtherMonthlyAmount,
            bill.WaterAmount,
            bill.ElectricAmount,
            bill.OtherAmount);

    /// <summary>
    /// A null otherAmount counts as zero, e.g. rent 3000, water 150 and electric 400 with no other
    /// amount total 3550.
    /// </summary>
    public static decimal CalculateTotal(
        decimal rentAmount,
        decimal commonAreaAmount,
        decimal parkingAmount,
        decimal garbageAmount,
        decimal otherMonthlyAmount,
        decimal waterAmount,
        decimal electricAmount,
        decimal? otherAmount) =>
        rentAmount + commonAreaAmount + parkingAmount + garbageAmount + otherMonthlyAmount
        + waterAmount + electricAmount + (otherAmount ?? 0m);

    public static bool CanEdit(BillStatus status) => status == BillStatus.Pending;

    public static bool CanMarkPaid(BillStatus status) => status == BillStatus.Pending;

    public static bool CanCancel(BillStatus status) => status == BillStatus.Pending;

    /// <summary>
    /// Only cancelled bills can be deleted, so a pending bill must be cancelled first, and a bill
    /// in any other status cannot be removed.
    /// </summary>
    public static bool CanDelete(BillStatus status) => status == BillStatus.Cancelled;

    public static bool AreAmountsValid(MonthlyBill bill) =>
        AreAmountsValid(
            bill.RentAmount,
            bill.CommonAreaAmount,
            bill.ParkingAmount,
            bill.GarbageAmount,
            bill.OtherMonthlyAmount,
            bill.WaterAmount,
            bill.ElectricAmount,
            bill.OtherAmount);

    /// <summary>
    /// Zero passes and only negatives fail; a null otherAmount passes.
    /// </summary>
    public static bool AreAmountsValid(
        decimal rentAmount,
        decimal commonAreaAmount,
        decimal parkingAmount,
        decimal garbageAmount,
        decimal otherMonthlyAmount,
        decimal waterAmount,
        decimal electricAmount,
        decimal? otherAmount) =>
        rentAmount >= 0m
        && commonAreaAmount >= 0m
        && parkingAmount >= 0m
        && garbageAmount >= 0m
        && otherMonthlyAmount >= 0m
        && waterAmount >= 0m
        && electricAmount >= 0m
        && (!otherAmount.HasValue || otherAmount.Value >= 0m);
}
