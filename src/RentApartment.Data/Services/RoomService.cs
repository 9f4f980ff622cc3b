/*
 * Lists, creates, edits and deletes room records, and asks the authorization checker before any
 * database work. Create and update require general write access and reject a room number already
 * used by another room of the same property. Delete requires the DeleteOrCancel permission
 * instead. Each successful change is saved first and then audited with the room id, so a failed
 * save leaves no audit entry.
 */
using Microsoft.EntityFrameworkCore;
using RentApartment.Core.Constants;
using RentApartment.Core.Entities;
using RentApartment.Core.Enums;
using RentApartment.Core.Security;

namespace RentApartment.Data.Services;

/// <summary>
/// Room CRUD; create and update require write permission, delete requires the separate DeleteOrCancel
/// permission.
/// </summary>
public sealed class RoomService : IRoomService
{
    private readonly RentApartmentDbContext _db;
    private readonly IAuditLogService _auditLog;
    private readonly IAuthorizationChecker _auth;

    public RoomService(RentApartmentDbContext db, IAuditLogService auditLog, IAuthorizationChecker auth)
    {
        _db = db;
        _auditLog = auditLog;
        _auth = auth;
    }

    /// <summary>
    /// Sorted by building, then floor, then room number. RoomNumber is a string, so text ordering
    /// applies and "10" sorts before "9".
    /// </summary>
    public async Task<IReadOnlyList<Room>> GetAllAsync(CancellationToken cancellationToken = default)
    {
        return await _db.Rooms
            .AsNoTracking()
            .OrderBy(r => r.Building)
            .ThenBy(r => r.Floor)
            .ThenBy(r => r.RoomNumber)
            .ToListAsync(cancellationToken);
    }

    public async Task<Room?> GetByIdAsync(int id, CancellationToken cancellationToken = default)
    {
        return await _db.Rooms
            .AsNoTracking()
            .FirstOrDefaultAsync(r => r.Id == id, cancellationToken);
    }

    public async Task<(bool Success, string? Message)> CreateAsync(
        Room room,
        CancellationToken cancellationToken = default)
    {
        var (allowed, message) = await _auth.EnsureWriteAllowedAsync(cancellationToken);
        if (!allowed)
        {
            return (false, message);
        }

        // Uniqueness is scoped to the caller-supplied PropertyId, and no id is excluded because
        // the room is new.
        if (await RoomNumberExistsAsync(room.PropertyId, room.RoomNumber, null, cancellationToken))
        {
            return (false, $"เลขห้อง {room.RoomNumber} มีอยู่แล้ว");
        }

        room.Building = string.IsNullOrWhiteSpace(room.Building) ? null : room.Building.Trim();
        _db.Rooms.Add(room);
        await _db.SaveChangesAsync(cancellationToken);
        // Room.Id is read after the save, so a store-generated key is already filled in when it is
        // logged.
        await _auditLog.LogOperationAsync(AuditActions.RoomCreate, $"เพิ่มห้อง {room.RoomNumber}", "Room", room.Id.ToString());
        return (true, null);
    }

    public async Task<(bool Success, string? Message)> UpdateAsync(
        Room room,
        CancellationToken cancellationToken = default)
    {
        var (allowed, message) = await _auth.EnsureWriteAllowedAsync(cancellationToken);
        if (!allowed)
        {
            return (false, message);
        }

        var existing = await _db.Rooms.FirstOrDefaultAsync(r => r.Id == room.Id, cancellationToken);
        if (existing is null)
        {
            return (false, "ไม่พบห้องพัก");
        }

        // The duplicate check uses the stored PropertyId rather than the incoming one, and it
        // excludes the room's own id. Saving a room with its unchanged number therefore passes.
        if (await RoomNumberExistsAsync(existing.PropertyId, room.RoomNumber, room.Id, cancellationToken))
        {
            return (false, $"เลขห้อง {room.RoomNumber} มีอยู่แล้ว");
        }

        // PropertyId is not among the copied fields, so a room cannot be moved to another property
        // through this method.
        existing.RoomNumber = room.RoomNumber;
        existing.Building = string.IsNullOrWhiteSpace(room.Building) ? null : room.Building.Trim();
        existing.Floor = room.Floor;
        existing.Status = room.Status;
        existing.RentalMode = room.RentalMode;
        existing.DailyRate = room.DailyRate;
        existing.MonthlyRate = room.MonthlyRate;
        existing.Notes = room.Notes;

        await _db.SaveChangesAsync(cancellationToken);
        await _auditLog.LogOperationAsync(AuditActions.RoomUpdate, $"แก้ไขห้อง {existing.RoomNumber}", "Room", existing.Id.ToString());
        return (true, null);
    }

    public async Task<(bool Success, string? Message)> DeleteAsync(
        int id,
        CancellationToken cancellationToken = default)
    {
        var (allowed, message) = await _auth.EnsurePermissionAsync(AppPermission.DeleteOrCancel, cancellationToken);
        if (!allowed)
        {
            return (false, message);
        }

        var existing = await _db.Rooms.FirstOrDefaultAsync(r => r.Id == id, cancellationToken);
        if (existing is null)
        {
            return (false, "ไม่พบห้องพัก");
        }

        _db.Rooms.Remove(existing);
        await _db.SaveChangesAsync(cancellationToken);
        // The removed entity object is still in memory, so its Id and RoomNumber remain readable
        // for the audit entry after the delete is saved.
        await _auditLog.LogOperationAsync(AuditActions.RoomDelete, $"ลบห้อง {existing.RoomNumber}", "Room", existing.Id.ToString());
        return (true, null);
    }

    /// <summary>
    /// Returns true when another room in the same property has this number. excludeId is null on
    /// create and holds the room's own id on update.
    /// </summary>
    private async Task<bool> RoomNumberExistsAsync(
        int propertyId,
        string roomNumber,
        int? excludeId,
        CancellationToken cancellationToken)
    {
        // Comparison runs in the database, so case sensitivity follows the column collation.
        var query = _db.Rooms.Where(r => r.PropertyId == propertyId && r.RoomNumber == roomNumber);
        if (excludeId.HasValue)
        {
            query = query.Where(r => r.Id != excludeId.Value);
        }

        return await query.AnyAsync(cancellationToken);
    }
}
