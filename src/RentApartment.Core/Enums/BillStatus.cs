/*
 * Bill states are numbered from 1, so default(BillStatus) matches no member.
 */
namespace RentApartment.Core.Enums;

public enum BillStatus
{
    Pending = 1,
    Paid = 2,
    Cancelled = 3,
}
