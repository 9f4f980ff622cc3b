/*
 * JWT issuer, audience, signing key and token lifetime settings under the section named by
 * SectionName; lifetime defaults to 24 hours.
 */
namespace RentApartment.Core.Options;

public sealed class ApiOptions
{
    public const string SectionName = "Api";

    public string JwtIssuer { get; set; } = "RentApartment";
    public string JwtAudience { get; set; } = "RentApartment.Mobile";
    public string JwtSigningKey { get; set; } = string.Empty;
    public int TokenLifetimeHours { get; set; } = 24;
}
