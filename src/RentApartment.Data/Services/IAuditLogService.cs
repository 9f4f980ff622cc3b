/*
 * Declares the audit log contract. Authentication events can carry optional user id, email,
 * display name and IP address. General operations can carry an optional entity type and id. Reads
 * go through an AuditLogFilter, and a separate method purges expired entries.
 */
using RentApartment.Core.Entities;
using RentApartment.Core.Models;

namespace RentApartment.Data.Services;

public interface IAuditLogService
{
    Task LogAuthenticationAsync(
        string action,
        string message,
        string? userId = null,
        string? userEmail = null,
        string? userDisplayName = null,
        string? ipAddress = null,
        CancellationToken cancellationToken = default);

    Task LogOperationAsync(
        string action,
        string message,
        string? entityType = null,
        string? entityId = null,
        CancellationToken cancellationToken = default);

    Task<IReadOnlyList<AuditLog>> GetLogsAsync(
        AuditLogFilter filter,
        CancellationToken cancellationToken = default);

    Task PurgeExpiredAsync(CancellationToken cancellationToken = default);
}
