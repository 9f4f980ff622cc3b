/*
 * Members share names with AppPolicies. Their values are implicit and start at zero.
 */
namespace RentApartment.Core.Enums;

/// <summary>สิทธิ์ฟังก์ชันที่กำหนดใน Role Permissions</summary>
public enum AppPermission
{
    ManageUsers,
    ManageSettings,
    ManageSystemSettings,
    ViewAuditLogs,
    DeleteOrCancel,
}
