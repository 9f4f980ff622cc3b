/*
 * Chooses which optional details a printed bill shows, either from built-in defaults or copied
 * field by field from the stored system settings.
 */
using RentApartment.Core.Entities;

namespace RentApartment.Core.Models;

public sealed class BillPrintSettings
{
    /// <summary>
    /// Default shows the print time on both daily and monthly bills and shows company tax IDs, but
    /// hides individual customers' tax IDs.
    /// </summary>
    public static BillPrintSettings Default { get; } = new();

    public bool ShowPrintTimeOnDailyBill { get; init; } = true;
    public bool ShowPrintTimeOnMonthlyBill { get; init; } = true;
    public bool ShowIndividualCustomerTaxIdOnBill { get; init; }
    public bool ShowCompanyCustomerTaxIdOnBill { get; init; } = true;

    public static BillPrintSettings From(SystemSettings settings) =>
        new()
        {
            ShowPrintTimeOnDailyBill = settings.ShowPrintTimeOnDailyBill,
            ShowPrintTimeOnMonthlyBill = settings.ShowPrintTimeOnMonthlyBill,
            ShowIndividualCustomerTaxIdOnBill = settings.ShowIndividualCustomerTaxIdOnBill,
            ShowCompanyCustomerTaxIdOnBill = settings.ShowCompanyCustomerTaxIdOnBill,
        };
}
