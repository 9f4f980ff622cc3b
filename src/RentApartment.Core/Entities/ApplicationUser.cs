/*
 * Identity user account plus an optional, nullable display name.
 */
using Microsoft.AspNetCore.Identity;

namespace RentApartment.Core.Entities;

public sealed class ApplicationUser : IdentityUser
{
    // DisplayName ไม่มีค่าเริ่มต้น — null ได้
    public string? DisplayName { get; set; }
}
