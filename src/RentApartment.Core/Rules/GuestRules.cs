using System.Text.RegularExpressions;
using RentApartment.Core.Entities;
using RentApartment.Core.Enums;

namespace RentApartment.Core.Rules;

public static partial class GuestRules
{
    /// <summary>
    /// Companies are named by CompanyName and everyone else by FullName, trimmed; empty when blank.
    /// </summary>
    public static string GetDisplayName(Guest guest) =>
        (guest.GuestType == GuestType.Company ? guest.CompanyName : guest.FullName)?.Trim() ?? string.Empty;

    public static string? GetPrimaryPhone(Guest guest) =>
        string.IsNullOrWhiteSpace(guest.Phone) ? null : guest.Phone.Trim();

    /// <summary>
    /// Trims and folds inner runs of white space to one space; a blank name prints as "-".
    /// </summary>
    public static string FormatNameForBill(string? name) =>
        string.IsNullOrWhiteSpace(name) ? "-" : WhiteSpaceRun().Replace(name.Trim(), " ");

    [GeneratedRegex(@"\s+")]
    private static partial Regex WhiteSpaceRun();
}
