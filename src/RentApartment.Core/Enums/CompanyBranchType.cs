/*
 * Values start at 1, so the zero default matches neither member.
 */
namespace RentApartment.Core.Enums;

public enum CompanyBranchType
{
    HeadOffice = 1,
    Branch = 2,
}
