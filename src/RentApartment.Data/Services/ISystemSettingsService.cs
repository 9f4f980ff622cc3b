/*
 * Declares access to the system settings, including a non-null ensure method and the bill print
 * settings. One update sets the print-time and customer tax-id display flags together with the
 * audit log retention days.
 */
using RentApartment.Core.Entities;
using RentApartment.Core.Models;

namespace RentApartment.Data.Services;

public interface ISystemSettingsService
{
    Task<SystemSettings> GetAsync(CancellationToken cancellationToken = default);
    Task<SystemSettings> EnsureDefaultAsync(CancellationToken cancellationToken = default);
    Task<BillPrintSettings> GetBillPrintSettingsAsync(CancellationToken cancellationToken = default);

    Task<(bool Success, string Message)> UpdateAsync(
        bool showPrintTimeOnDailyBill,
        bool showPrintTimeOnMonthlyBill,
        bool showIndividualCustomerTaxIdOnBill,
        bool showCompanyCustomerTaxIdOnBill,
        int auditLogRetentionDays,
        CancellationToken cancellationToken = default);
}
