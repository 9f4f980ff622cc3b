using RentApartment.Core.Constants;
using RentApartment.Core.Enums;

namespace RentApartment.Core.Security;

/// <summary>
/// Role permissions: Admin and Owner hold every permission, Manager a fixed few, Employee none.
/// </summary>
public static class PermissionRules
{
    private static readonly AppPermission[] ManagerPermissions =
    [
        AppPermission.ManageSettings,
        AppPermission.ViewAuditLogs,
        AppPermission.DeleteOrCancel,
    ];

    public static bool HasPermission(IEnumerable<string> roles, AppPermission permission) =>
        roles.Any(role => role switch
        {
            AppRoles.Admin or AppRoles.Owner => true,
            AppRoles.Manager => ManagerPermissions.Contains(permission),
            _ => false,
        });
}
