/*
 * Optional year, month and status criteria for narrowing a list of bills.
 */
using RentApartment.Core.Enums;

namespace RentApartment.Core.Models;

public sealed class BillListFilter
{
    public int? BillingYear { get; set; }
    public int? BillingMonth { get; set; }
    public BillStatus? Status { get; set; }
}
