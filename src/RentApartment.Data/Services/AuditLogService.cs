/*
 * Records audit entries for sign-in events and data operations, filling in user details from the
 * current-user accessor. It reads entries back only behind a view permission and deletes those
 * older than the configured retention. Each log call saves right away through the shared context.
 * That save also persists any other pending changes tracked by the same context and runs its
 * timestamp stamping.
 */
using Microsoft.EntityFrameworkCore;
using RentApartment.Core.Entities;
using RentApartment.Core.Enums;
using RentApartment.Core.Models;
using RentApartment.Core.Security;

namespace RentApartment.Data.Services;

public sealed class AuditLogService : IAuditLogService
{
    private readonly RentApartmentDbContext _db;
    private readonly ICurrentUserAccessor _currentUser;
    private readonly IAuthorizationChecker _auth;

    public AuditLogService(
        RentApartmentDbContext db,
        ICurrentUserAccessor currentUser,
        IAuthorizationChecker auth)
    {
        _db = db;
        _currentUser = currentUser;
        _auth = auth;
    }

    public async Task LogAuthenticationAsync(
        string action,
        string message,
        string? userId = null,
        string? userEmail = null,
        string? userDisplayName = null,
        string? ipAddress = null,
        CancellationToken cancellationToken = default)
    {
        // Explicit arguments win, and accessor values fill only the ones left null. For example,
        // passing userEmail without userId records the given email with the accessor's UserId.
        var user = await _currentUser.GetAsync(cancellationToken);
        _db.AuditLogs.Add(new AuditLog
        {
            Category = AuditLogCategory.Authentication,
            Action = action,
            UserId = userId ?? user?.UserId,
            UserEmail = userEmail ?? user?.Email,
            UserDisplayName = userDisplayName ?? user?.DisplayName,
            Message = message,
            IpAddress = ipAddress ?? user?.IpAddress
        });
        // Saving here runs ApplyTimestamps, which is what sets CreatedAt on the new entry.
        await _db.SaveChangesAsync(cancellationToken);
    }

    public async Task LogOperationAsync(
        string action,
        string message,
        string? entityType = null,
        string? entityId = null,
        CancellationToken cancellationToken = default)
    {
        var user = await _currentUser.GetAsync(cancellationToken);
        _db.AuditLogs.Add(new AuditLog
        {
            Category = AuditLogCategory.Operation,
            Action = action,
            UserId = user?.UserId,
            UserEmail = user?.Email,
            UserDisplayName = user?.DisplayName,
            Message = message,
            EntityType = entityType,
            EntityId = entityId,
            IpAddress = user?.IpAddress
        });
        await _db.SaveChangesAsync(cancellationToken);
    }

    public async Task<IReadOnlyList<AuditLog>> GetLogsAsync(AuditLogFilter filter, CancellationToken cancellationToken = default)
    {
        // requireWrite is false so logs stay readable when the license blocks writes. A denied
        // caller gets an empty list rather than an error message.
        var (ok, _) = await _auth.EnsurePermissionAsync(AppPermission.ViewAuditLogs, cancellationToken, requireWrite: false);
        if (!ok)
        {
            return Array.Empty<AuditLog>();
        }

        // A Take of 0, a negative value or 1500 falls back to 200, while 50 is kept as is.
        var take = filter.Take is > 0 and <= 1000 ? filter.Take : 200;
        var query = _db.AuditLogs.AsNoTracking().AsQueryable();

        if (filter.Category is AuditLogCategory category)
        {
            query = query.Where(a => a.Category == category);
        }

        if (!string.IsNullOrWhiteSpace(filter.UserEmail))
        {
            var email = filter.UserEmail.Trim();
            // This matches the trimmed input as a substring anywhere in the stored email.
            query = query.Where(a => a.UserEmail != null && a.UserEmail.Contains(email));
        }

        if (filter.FromDate is { } from)
        {
            // Filter dates are local calendar days, converted to UTC to compare with the UTC
            // CreatedAt values.
            var fromUtc = from.ToDateTime(TimeOnly.MinValue, DateTimeKind.Local).ToUniversalTime();
            query = query.Where(a => a.CreatedAt >= fromUtc);
        }

        if (filter.ToDate is { } to)
        {
            // ToDate is inclusive: a ToDate of the 5th gives an exclusive bound at local midnight
            // starting the 6th.
            var toUtc = to.AddDays(1).ToDateTime(TimeOnly.MinValue, DateTimeKind.Local).ToUniversalTime();
            query = query.Where(a => a.CreatedAt < toUtc);
        }

        return await query.OrderByDescending(a => a.CreatedAt).Take(take).ToListAsync(cancellationToken);
    }

    public async Task PurgeExpiredAsync(CancellationToken cancellationToken = default)
    {
        // This uses the settings row with the lowest Id. With no row, retention defaults to 90
        // days.
        var retentionDays = (await _db.SystemSettings.AsNoTracking()
            .OrderBy(s => s.Id)
            .FirstOrDefaultAsync(cancellationToken))?.AuditLogRetentionDays ?? 90;

        var cutoff = DateTime.UtcNow.AddDays(-retentionDays);
        // ExecuteDeleteAsync runs directly in the database, so no SaveChanges is needed and
        // already tracked entities are not updated.
        await _db.AuditLogs.Where(a => a.CreatedAt < cutoff).ExecuteDeleteAsync(cancellationToken);
    }
}
