/*
 * Declares user account administration: listing users, creating one with email, display name,
 * password and role, changing a role, and deleting a user.
 */
using RentApartment.Core.Models;

namespace RentApartment.Data.Services;

public interface IUserManagementService
{
    Task<IReadOnlyList<UserListItem>> GetAllAsync(CancellationToken cancellationToken = default);

    Task<(bool Success, string Message)> CreateAsync(
        string email,
        string displayName,
        string password,
        string role,
        CancellationToken cancellationToken = default);

    /// <summary>เปลี่ยนบทบาท — ไม่เปลี่ยนสถานะเปิด/ปิดใช้งานของผู้ใช้</summary>
    Task<(bool Success, string Message)> UpdateRoleAsync(
        string userId,
        string role,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes the id of the user to delete and the id of the user making the request.
    /// </summary>
    Task<(bool Success, string Message)> DeleteAsync(
        string userId,
        string currentUserId,
        CancellationToken cancellationToken = default);
}
