/*
 * Name, address and phone used for seeding the property; only Name has a default.
 */
namespace RentApartment.Core.Options;

public sealed class PropertySeedOptions
{
    public const string SectionName = "PropertySeed";

    public string Name { get; set; } = "อพาร์ตของฉัน";
    public string? Address { get; set; }
    public string? Phone { get; set; }
}
