/*
 * Answers permission questions for the current user by combining login state, role rules from
 * PermissionRules and the license status. EnsurePermissionAsync checks in order: write allowance
 * when requireWrite is set (which itself requires login), then login, then role. It returns the
 * first failure's user-facing message, or (true, null) when all checks pass.
 */
using RentApartment.Core.Enums;
using RentApartment.Core.Licensing;
using RentApartment.Core.Security;

namespace RentApartment.Data.Services;

public sealed class AuthorizationChecker : IAuthorizationChecker
{
    private readonly ICurrentUserAccessor _currentUser;
    private readonly ILicenseService _license;

    public AuthorizationChecker(ICurrentUserAccessor currentUser, ILicenseService license)
    {
        _currentUser = currentUser;
        _license = license;
    }

    public async Task<bool> HasPermissionAsync(AppPermission permission, CancellationToken cancellationToken = default)
    {
        var user = await _currentUser.GetAsync(cancellationToken);
        // This check looks only at login and roles and ignores the license.
        return user != null && !string.IsNullOrEmpty(user.UserId) && PermissionRules.HasPermission(user.Roles, permission);
    }

    public async Task<(bool Ok, string? Message)> EnsurePermissionAsync(
        AppPermission permission,
        CancellationToken cancellationToken = default,
        bool requireWrite = true)
    {
        // requireWrite defaults to true, so read-only callers must pass false explicitly. With it
        // set, login is checked twice and the accessor is queried several times.
        if (requireWrite)
        {
            var write = await EnsureWriteAllowedAsync(cancellationToken);
            if (!write.Ok)
            {
                return write;
            }
        }

        var auth = await EnsureAuthenticatedAsync(cancellationToken);
        if (!auth.Ok)
        {
            return auth;
        }

        var user = await _currentUser.GetAsync(cancellationToken);
        // The user is fetched again here, and the null test guards the role lookup.
        if (user == null || !PermissionRules.HasPermission(user.Roles, permission))
        {
            return (false, "ไม่มีสิทธิ์ดำเนินการนี้");
        }

        return (true, null);
    }

    public async Task<(bool Ok, string? Message)> EnsureAuthenticatedAsync(CancellationToken cancellationToken = default)
    {
        var user = await _currentUser.GetAsync(cancellationToken);
        if (user == null || string.IsNullOrEmpty(user.UserId))
        {
            return (false, "กรุณาเข้าสู่ระบบ");
        }

        return (true, null);
    }

    public async Task<(bool Ok, string? Message)> EnsureWriteAllowedAsync(CancellationToken cancellationToken = default)
    {
        var auth = await EnsureAuthenticatedAsync(cancellationToken);
        if (!auth.Ok)
        {
            return auth;
        }

        // The license is consulted only after login succeeds, so a signed-out caller gets the
        // login message rather than the license one.
        var status = await _license.GetStatusAsync(cancellationToken);
        if (!status.AllowsWrite)
        {
            return (false, "หมดระยะทดลองใช้งาน — ดูข้อมูลได้อย่างเดียว กรุณาลงทะเบียนที่ เมนู ลงทะเบียน");
        }

        return (true, null);
    }
}
