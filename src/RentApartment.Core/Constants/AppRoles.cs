/*
 * Role name strings and two lists: All holds every role, Assignable holds the ones offered when
 * creating or editing users.
 */
namespace RentApartment.Core.Constants;

public static class AppRoles
{
    public const string Admin = "Admin";
    public const string Owner = "Owner";
    public const string Manager = "Manager";
    public const string Employee = "Employee";

    /// <summary>
    /// Admin is listed last here.
    /// </summary>
    public static readonly IReadOnlyList<string> All = [Owner, Manager, Employee, Admin];

    /// <summary>บทบาทที่เลือกได้เมื่อสร้าง/แก้ไขผู้ใช้ (ไม่รวม Admin)</summary>
    public static readonly IReadOnlyList<string> Assignable = [Owner, Manager, Employee];
}
