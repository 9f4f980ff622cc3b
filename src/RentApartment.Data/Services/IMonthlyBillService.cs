/*
 * Declares monthly bill handling. It covers filtered listing, fetching one bill, the contracts
 * that can be billed, and a draft for one contract, year and month. It can also create, update,
 * mark paid, cancel or delete bills, each reporting a success flag and message.
 */
using RentApartment.Core.Entities;
using RentApartment.Core.Models;

namespace RentApartment.Data.Services;

public interface IMonthlyBillService
{
    Task<IReadOnlyList<MonthlyBill>> GetAllAsync(BillListFilter? filter = null, CancellationToken cancellationToken = default);
    Task<MonthlyBill?> GetByIdAsync(int id, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<MonthlyContract>> GetBillableContractsAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// The draft is nullable, so callers must handle getting none back.
    /// </summary>
    Task<BillDraft?> GetBillDraftAsync(int contractId, int year, int month, CancellationToken cancellationToken = default);
    /// <summary>
    /// A bill for a contract, year and month that already has a bill breaks the unique index in
    /// MonthlyBillConfiguration, and cancelled bills count too.
    /// </summary>
    Task<(bool Success, string Message)> CreateAsync(MonthlyBill bill, CancellationToken cancellationToken = default);
    Task<(bool Success, string Message)> UpdateAsync(MonthlyBill bill, CancellationToken cancellationToken = default);
    Task<(bool Success, string Message)> MarkPaidAsync(int id, CancellationToken cancellationToken = default);
    Task<(bool Success, string Message)> CancelAsync(int id, CancellationToken cancellationToken = default);
    Task<(bool Success, string Message)> DeleteAsync(int id, CancellationToken cancellationToken = default);
}
