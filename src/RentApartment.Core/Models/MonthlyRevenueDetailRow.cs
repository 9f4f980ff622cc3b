/*
 * Immutable record for one bill row in a monthly revenue breakdown; PaidAt may be null.
 */
namespace RentApartment.Core.Models;

public sealed record MonthlyRevenueDetailRow(
    int BillId,
    int BillingYear,
    int BillingMonth,
    string RoomNumber,
    string TenantName,
    DateTime? PaidAt,
    decimal Amount);
