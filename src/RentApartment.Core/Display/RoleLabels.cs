/*
 * Translates role name strings to Thai labels. Matching is case-sensitive, and unknown roles are
 * returned unchanged.
 */
namespace RentApartment.Core.Display;

public static class RoleLabels
{
    public static string GetRole(string role) => role switch
    {
        "Owner" => "เจ้าของ",
        "Manager" => "ผู้จัดการ",
        "Employee" => "พนักงาน",
        "Admin" => "ผู้ดูแลระบบ",
        _ => role,
    };
}
