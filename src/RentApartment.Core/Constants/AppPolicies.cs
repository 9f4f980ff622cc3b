/*
 * Policy name constants built with nameof, so each string equals its own identifier and matches
 * the AppPermission member of the same name.
 */
namespace RentApartment.Core.Constants;

public static class AppPolicies
{
    public const string ManageUsers = nameof(ManageUsers);
    public const string ManageSettings = nameof(ManageSettings);
    public const string ManageSystemSettings = nameof(ManageSystemSettings);
    public const string ViewAuditLogs = nameof(ViewAuditLogs);
    public const string DeleteOrCancel = nameof(DeleteOrCancel);
}
