/*
 * Names the kinds of license key and fixes the values that signed v2 keys embed and check.
 */
namespace CydaRio.Core.Signed;

public enum LicenseKind
{
    Unknown = 0,
    Legacy = 1,
    SignedV2 = 2
}

public static class SignedLicenseConstants
{
    public const int Version = 2;
    /// <summary>
    /// A key starting with this prefix followed by a dot is routed to signed verification.
    /// </summary>
    public const string Prefix = "KLV2";
    public const string ProductId = "RentApartment";
    public const string LicenseTypePerpetual = "perpetual";
    public const string LicenseTypeAnnual = "annual";
}
