/*
 * Values are implicit and zero-based, so the default value is Licensed.
 */
namespace RentApartment.Core.Licensing;

public enum LicenseStatus
{
    Licensed,
    Trial,
    Expired,
}
