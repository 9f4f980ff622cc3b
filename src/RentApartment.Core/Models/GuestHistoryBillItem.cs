/*
 * One monthly bill row in a guest's history, with room number and payment state.
 */
using RentApartment.Core.Enums;

namespace RentApartment.Core.Models;

public sealed record GuestHistoryBillItem(
    int Id,
    string RoomNumber,
    int BillingYear,
    int BillingMonth,
    BillStatus Status,
    decimal TotalAmount,
    DateTime? PaidAt);
