/*
 * Lists, creates, re-roles and deletes user accounts through Identity's UserManager. Every method
 * first asks IAuthorizationChecker for the ManageUsers permission, and listing does so without the
 * write requirement. The writes then check the role against AppRoles.Assignable and let Identity
 * accept or reject the change. Identity's errors are turned into one message through Describe, and
 * each audit call passes CancellationToken.None, so the entry is written even if the caller's
 * token was cancelled after the change.
 */
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using RentApartment.Core.Constants;
using RentApartment.Core.Display;
using RentApartment.Core.Entities;
using RentApartment.Core.Enums;
using RentApartment.Core.Models;
using RentApartment.Core.Security;

namespace RentApartment.Data.Services;

/// <summary>
/// User accounts on ASP.NET Core Identity; every action needs the ManageUsers permission and
/// writes are audited after they succeed.
/// </summary>
public sealed class UserManagementService : IUserManagementService
{
    private readonly UserManager<ApplicationUser> _userManager;
    private readonly IAuditLogService _auditLog;
    private readonly IAuthorizationChecker _auth;

    public UserManagementService(
        UserManager<ApplicationUser> userManager,
        IAuditLogService auditLog,
        IAuthorizationChecker auth)
    {
        _userManager = userManager;
        _auditLog = auditLog;
        _auth = auth;
    }

    public async Task<IReadOnlyList<UserListItem>> GetAllAsync(CancellationToken cancellationToken = default)
    {
        // Listing skips the licence check; a denied caller gets an empty list, not an error.
        var (ok, _) = await _auth.EnsurePermissionAsync(AppPermission.ManageUsers, cancellationToken, requireWrite: false);
        if (!ok)
            return [];

        // Users come back ordered by email, and their roles are fetched with one call per user.
        var users = await _userManager.Users.OrderBy(u => u.Email).ToListAsync(cancellationToken);
        var items = new List<UserListItem>(users.Count);
        foreach (var user in users)
        {
            var roles = await _userManager.GetRolesAsync(user);
            // Only the first role is shown, and a user with no role gets an empty string.
            items.Add(new UserListItem
            {
                Id = user.Id,
                Email = user.Email ?? string.Empty,
                DisplayName = user.DisplayName,
                Role = roles.FirstOrDefault() ?? string.Empty,
            });
        }

        return items;
    }

    public async Task<(bool Success, string Message)> CreateAsync(
        string email,
        string displayName,
        string password,
        string role,
        CancellationToken cancellationToken = default)
    {
        var auth = await _auth.EnsurePermissionAsync(AppPermission.ManageUsers, cancellationToken);
        if (!auth.Ok)
            return auth;

        // The role is checked before the email, so an unassignable role is reported even when the
        // email is blank.
        if (!AppRoles.Assignable.Contains(role))
            return (false, "บทบาทไม่ถูกต้อง");

        if (string.IsNullOrWhiteSpace(email))
            return (false, "กรุณาระบุอีเมล");

        // The trimmed email is used for the duplicate check and as both UserName and Email; a
        // blank display name is stored as null.
        email = email.Trim();
        if (await _userManager.FindByEmailAsync(email) is not null)
            return (false, "อีเมลนี้มีผู้ใช้อยู่แล้ว");

        var user = new ApplicationUser
        {
            UserName = email,
            Email = email,
            DisplayName = string.IsNullOrWhiteSpace(displayName) ? null : displayName.Trim(),
        };

        // Identity's own password and user rules decide; their messages are passed back.
        var result = await _userManager.CreateAsync(user, password);
        // The role is added only once the account exists, and a failure at either step returns
        // Identity's messages.
        if (result.Succeeded)
            result = await _userManager.AddToRoleAsync(user, role);
        if (!result.Succeeded)
            return (false, Describe(result));

        await _auditLog.LogOperationAsync(
            AuditActions.UserCreate,
            $"เพิ่มผู้ใช้ {email} ({RoleLabels.GetRole(role)})",
            nameof(ApplicationUser),
            user.Id,
            CancellationToken.None);
        return (true, "เพิ่มผู้ใช้แล้ว");
    }

    public async Task<(bool Success, string Message)> UpdateRoleAsync(
        string userId,
        string role,
        CancellationToken cancellationToken = default)
    {
        var auth = await _auth.EnsurePermissionAsync(AppPermission.ManageUsers, cancellationToken);
        if (!auth.Ok)
            return auth;

        if (!AppRoles.Assignable.Contains(role))
            return (false, "บทบาทไม่ถูกต้อง");

        var user = await _userManager.FindByIdAsync(userId);
        if (user is null)
            return (false, "ไม่พบผู้ใช้");

        // Only the roles change; lockout and every other field stay as they are.
        var result = await _userManager.RemoveFromRolesAsync(user, await _userManager.GetRolesAsync(user));
        if (result.Succeeded)
            result = await _userManager.AddToRoleAsync(user, role);
        if (!result.Succeeded)
            return (false, Describe(result));

        await _auditLog.LogOperationAsync(
            AuditActions.UserUpdate,
            $"เปลี่ยนบทบาท {user.Email} เป็น {RoleLabels.GetRole(role)}",
            nameof(ApplicationUser),
            user.Id,
            CancellationToken.None);
        return (true, "เปลี่ยนบทบาทแล้ว");
    }

    public async Task<(bool Success, string Message)> DeleteAsync(
        string userId,
        string currentUserId,
        CancellationToken cancellationToken = default)
    {
        var auth = await _auth.EnsurePermissionAsync(AppPermission.ManageUsers, cancellationToken);
        if (!auth.Ok)
            return auth;

        // The exact, case-sensitive comparison with the caller's Id comes before the lookup, so
        // this method never deletes the account passed as currentUserId.
        if (string.Equals(userId, currentUserId, StringComparison.Ordinal))
            return (false, "ลบบัญชีของตัวเองไม่ได้");

        var user = await _userManager.FindByIdAsync(userId);
        if (user is null)
            return (false, "ไม่พบผู้ใช้");

        var result = await _userManager.DeleteAsync(user);
        if (!result.Succeeded)
            return (false, Describe(result));

        await _auditLog.LogOperationAsync(
            AuditActions.UserDelete,
            $"ลบผู้ใช้ {user.Email}",
            nameof(ApplicationUser),
            user.Id,
            CancellationToken.None);
        return (true, "ลบผู้ใช้แล้ว");
    }

    /// <summary>
    /// Joins the error descriptions with single spaces.
    /// </summary>
    private static string Describe(IdentityResult result) =>
        string.Join(" ", result.Errors.Select(e => e.Description));
}
