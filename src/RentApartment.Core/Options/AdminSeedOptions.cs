/*
 * Administrator email, password and display name settings under the section named by SectionName,
 * each with a built-in default.
 */
namespace RentApartment.Core.Options;

public sealed class AdminSeedOptions
{
    public const string SectionName = "AdminSeed";

    public string Email { get; set; } = "admin@local";
    public string Password { get; set; } = "<ADMIN_PASSWORD>";
    public string DisplayName { get; set; } = "ผู้ดูแลระบบ";
}
