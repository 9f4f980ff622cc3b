/*
 * Permission checks keyed by AppPermission. There is a boolean query, plus Ensure methods that
 * return an Ok flag and a message. In EnsurePermissionAsync, requireWrite defaults to true and
 * comes after the cancellation token. A caller who wants to pass it positionally must therefore
 * supply a token first, or else name the argument.
 */
using RentApartment.Core.Enums;

namespace RentApartment.Core.Security;

/// <summary>ตรวจสอบสิทธิ์จาก Role Permissions</summary>
public interface IAuthorizationChecker
{
    Task<bool> HasPermissionAsync(AppPermission permission, CancellationToken cancellationToken = default);
    Task<(bool Ok, string Message)> EnsurePermissionAsync(
        AppPermission permission,
        CancellationToken cancellationToken = default,
        bool requireWrite = true);
    Task<(bool Ok, string Message)> EnsureAuthenticatedAsync(CancellationToken cancellationToken = default);
    Task<(bool Ok, string Message)> EnsureWriteAllowedAsync(CancellationToken cancellationToken = default);
}
