/*
 * Manages daily room bookings through Entity Framework. Read queries return untracked bookings and
 * rooms, plus a per-room availability view for a date range. Write actions move a booking through
 * Reserved, CheckedIn, CheckedOut and Cancelled. Create and Update both pass through
 * ValidateBookingAsync, which checks dates, the room's rental mode, clashes with other daily stays
 * and with active monthly contracts, and the guest, then copies guest details onto the booking.
 * Check-in and check-out also change the linked room's status in the same save, and a total is
 * computed from the room's daily rate only when the caller leaves TotalAmount empty.
 */
using Microsoft.EntityFrameworkCore;
using RentApartment.Core.Constants;
using RentApartment.Core.Enums;
using RentApartment.Core.Entities;
using RentApartment.Core.Models;
using RentApartment.Core.Rules;
using RentApartment.Core.Security;

namespace RentApartment.Data.Services;

/// <summary>
/// Every write action checks authorisation first, returns a (Success, Message) pair instead of throwing
/// on a rule failure, and writes an audit entry only after a successful save.
/// </summary>
public sealed class DailyBookingService : IDailyBookingService
{
    /// <summary>
    /// Shared by every method; entities loaded without AsNoTracking in the write actions are the
    /// ones their SaveChangesAsync call persists.
    /// </summary>
    private readonly RentApartmentDbContext _db;
    private readonly IAuditLogService _auditLog;
    private readonly IAuthorizationChecker _auth;

    public DailyBookingService(RentApartmentDbContext db, IAuditLogService auditLog, IAuthorizationChecker auth)
    {
        _db = db;
        _auditLog = auditLog;
        _auth = auth;
    }

    /// <summary>
    /// Newest check-in first, with ties broken by room number. Room and Guest are included so
    /// callers can show them, and results are untracked, so editing them saves nothing.
    /// </summary>
    public async Task<IReadOnlyList<DailyBooking>> GetAllAsync(CancellationToken cancellationToken = default)
    {
        return await _db.DailyBookings.AsNoTracking()
            .Include(b => b.Room)
            .Include(b => b.Guest)
            .OrderByDescending(b => b.CheckInDate)
            .ThenBy(b => b.Room.RoomNumber)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Returns null when no booking has the id. The result is untracked, so UpdateAsync loads its
    /// own tracked copy instead of using it.
    /// </summary>
    public async Task<DailyBooking?> GetByIdAsync(int id, CancellationToken cancellationToken = default)
    {
        return await _db.DailyBookings.AsNoTracking()
            .Include(b => b.Room)
            .Include(b => b.Guest)
            .FirstOrDefaultAsync(b => b.Id == id, cancellationToken);
    }

    /// <summary>
    /// Filters on rental mode only, not room Status, so rooms under maintenance are still returned
    /// here and are flagged later by GetRoomAvailabilityAsync.
    /// </summary>
    public async Task<IReadOnlyList<Room>> GetDailyRentableRoomsAsync(CancellationToken cancellationToken = default)
    {
        return await _db.Rooms.AsNoTracking()
            .Where(r => r.RentalMode == RentalMode.DailyOnly || r.RentalMode == RentalMode.Both)
            .OrderBy(r => r.Building)
            .ThenBy(r => r.Floor)
            .ThenBy(r => r.RoomNumber)
            .ToListAsync(cancellationToken);
    }

    public async Task<IReadOnlyList<RoomAvailabilityInfo>> GetRoomAvailabilityAsync(
        DateOnly checkIn,
        DateOnly checkOut,
        int? excludeBookingId = null,
        CancellationToken cancellationToken = default)
    {
        var rooms = await GetDailyRentableRoomsAsync(cancellationToken);
        // An invalid date range yields the same empty list as having no daily-rentable rooms,
        // rather than a list of unavailable rooms.
        if (rooms.Count == 0 || !DailyBookingRules.IsValidDateRange(checkIn, checkOut))
            return [];

        // Half-open ranges: a stay ending on the day another starts does not clash, e.g. 1–3 and
        // 3–5 share no night. Only Reserved and CheckedIn stays block a room; Cancelled and
        // CheckedOut never do.
        var overlapQuery = _db.DailyBookings.AsNoTracking()
            .Where(b => (b.Status == BookingStatus.Reserved || b.Status == BookingStatus.CheckedIn)
                        && b.CheckInDate < checkOut && checkIn < b.CheckOutDate);

        // Lets an edit screen check availability without the booking being edited clashing with
        // its own stored dates.
        if (excludeBookingId is not null)
            overlapQuery = overlapQuery.Where(b => b.Id != excludeBookingId.Value);

        // The query is sorted by CheckInDate before being grouped in memory, so g.First() is the
        // earliest clashing stay for each room; that stay is the one shown in Detail even if the
        // room has several.
        var overlapByRoom = (await overlapQuery
                .OrderBy(b => b.CheckInDate)
                .Select(b => new
                {
                    b.RoomId,
                    b.CheckInDate,
                    b.CheckOutDate,
                    b.Status,
                    b.GuestName
                })
                .ToListAsync(cancellationToken))
            .GroupBy(b => b.RoomId)
            .ToDictionary(g => g.Key, g => g.First());

        var result = new List<RoomAvailabilityInfo>(rooms.Count);
        foreach (var room in rooms)
        {
            // Maintenance is tested before overlaps, so such a room reports the maintenance label
            // even when it also has a clashing booking. Other room statuses such as Occupied or
            // Cleaning do not block here; only overlapping stays do.
            if (room.Status == RoomStatus.Maintenance)
            {
                result.Add(new RoomAvailabilityInfo
                {
                    RoomId = room.Id,
                    IsAvailable = false,
                    StatusLabel = "ซ่อมบำรุง",
                    Detail = "ห้องอยู่ระหว่างซ่อมบำรุง"
                });
                continue;
            }

            if (overlapByRoom.TryGetValue(room.Id, out var overlap))
            {
                // The query keeps only Reserved and CheckedIn stays, so anything not CheckedIn
                // here is Reserved and gets the reserved label.
                var label = overlap.Status == BookingStatus.CheckedIn ? "มีผู้พัก" : "จองแล้ว";
                var stay = FormatStayRange(overlap.CheckInDate, overlap.CheckOutDate);
                result.Add(new RoomAvailabilityInfo
                {
                    RoomId = room.Id,
                    IsAvailable = false,
                    StatusLabel = label,
                    Detail = $"{overlap.GuestName} · {stay}"
                });
                continue;
            }

            // Free rooms carry no Detail text.
            result.Add(new RoomAvailabilityInfo
            {
                RoomId = room.Id,
                IsAvailable = true,
                StatusLabel = "ว่าง"
            });
        }

        return result;
    }

    public async Task<(bool Success, string? Message)> CreateAsync(DailyBooking booking, CancellationToken cancellationToken = default)
    {
        // The failed authorisation result is returned as-is, so its message reaches the caller
        // unchanged.
        var auth = await _auth.EnsureWriteAllowedAsync(cancellationToken);
        if (!auth.Ok) return auth;

        // Validation also writes the guest snapshot onto the booking, so it must run before the
        // entity is added and saved.
        var validation = await ValidateBookingAsync(booking, excludeId: null, cancellationToken);
        if (!validation.Ok)
            return validation;

        // A caller-supplied total is kept. Otherwise the total is rate times nights, or null when
        // the room has no daily rate; for a rate of 500 and a stay that CountNights counts as 3
        // nights, the total is 1500.
        if (!booking.TotalAmount.HasValue)
            booking.TotalAmount = await CalculateTotalAsync(booking, cancellationToken);
        _db.DailyBookings.Add(booking);
        // booking.Id is assigned by this save, so the audit text and entity id built from it have
        // to come afterwards.
        await _db.SaveChangesAsync(cancellationToken);
        await _auditLog.LogOperationAsync(
            AuditActions.BookingCreate,
            $"จองรายวัน #{booking.Id} — {booking.GuestName}",
            entityType: nameof(DailyBooking),
            entityId: booking.Id.ToString());
        return (true, null);
    }

    public async Task<(bool Success, string? Message)> UpdateAsync(DailyBooking booking, CancellationToken cancellationToken = default)
    {
        var auth = await _auth.EnsureWriteAllowedAsync(cancellationToken);
        if (!auth.Ok) return auth;

        // Loaded tracked so the field copies below are written by the later SaveChangesAsync.
        var existing = await _db.DailyBookings.Include(b => b.Room)
            .FirstOrDefaultAsync(b => b.Id == booking.Id, cancellationToken);
        if (existing is null)
            return (false, "ไม่พบการจอง");

        // Only Reserved stays can be edited; checked-in, checked-out and cancelled ones are fixed.
        if (existing.Status != BookingStatus.Reserved)
            return (false, "แก้ไขได้เฉพาะการจองที่ยังไม่เช็คอิน");

        // excludeId stops the booking from clashing with its own stored dates. The guest fields
        // copied below come from the incoming booking after ApplySnapshot has run on it.
        var validation = await ValidateBookingAsync(booking, excludeId: booking.Id, cancellationToken);
        if (!validation.Ok)
            return validation;

        // Status, PaidAt and Id are not copied, so an update can never change them.
        existing.RoomId = booking.RoomId;
        existing.GuestId = booking.GuestId;
        existing.GuestName = booking.GuestName;
        existing.GuestPhone = booking.GuestPhone;
        existing.VehiclePlate = booking.VehiclePlate;
        existing.VehicleType = booking.VehicleType;
        existing.CheckInDate = booking.CheckInDate;
        existing.CheckOutDate = booking.CheckOutDate;
        existing.Notes = booking.Notes;
        // With no total supplied, it is recomputed from the new room and dates; the previously
        // stored total is not kept.
        existing.TotalAmount = booking.TotalAmount ?? await CalculateTotalAsync(booking, cancellationToken);

        await _db.SaveChangesAsync(cancellationToken);
        await _auditLog.LogOperationAsync(
            AuditActions.BookingUpdate,
            $"แก้ไขจอง #{existing.Id} — {existing.GuestName}",
            entityType: nameof(DailyBooking),
            entityId: existing.Id.ToString());
        return (true, null);
    }

    public async Task<(bool Success, string? Message)> CancelAsync(int id, CancellationToken cancellationToken = default)
    {
        // Cancel and delete need the DeleteOrCancel permission, while the other write actions need
        // only general write access.
        var auth = await _auth.EnsurePermissionAsync(AppPermission.DeleteOrCancel, cancellationToken);
        if (!auth.Ok) return auth;

        // Cancelling changes only the status; the row stays, and the room's own status is left
        // alone.
        var booking = await _db.DailyBookings.FirstOrDefaultAsync(b => b.Id == id, cancellationToken);
        if (booking is null)
            return (false, "ไม่พบการจอง");

        if (booking.Status != BookingStatus.Reserved)
            return (false, "ยกเลิกได้เฉพาะการจองที่ยังไม่เช็คอิน");

        // Cancelled stays are ignored by both overlap queries, so the dates become bookable again
        // once this is saved.
        booking.Status = BookingStatus.Cancelled;
        await _db.SaveChangesAsync(cancellationToken);
        await _auditLog.LogOperationAsync(
            AuditActions.BookingCancel,
            $"ยกเลิกจอง #{booking.Id} — {booking.GuestName}",
            entityType: nameof(DailyBooking),
            entityId: booking.Id.ToString());
        return (true, null);
    }

    public async Task<(bool Success, string? Message)> CheckInAsync(int id, CancellationToken cancellationToken = default)
    {
        var auth = await _auth.EnsureWriteAllowedAsync(cancellationToken);
        if (!auth.Ok) return auth;

        // Room is included so its status change is saved in the same SaveChangesAsync as the
        // booking's.
        var booking = await _db.DailyBookings.Include(b => b.Room)
            .FirstOrDefaultAsync(b => b.Id == id, cancellationToken);
        if (booking is null)
            return (false, "ไม่พบการจอง");

        if (booking.Status != BookingStatus.Reserved)
            return (false, "เช็คอินได้เฉพาะสถานะจองแล้ว");

        booking.Status = BookingStatus.CheckedIn;
        // A booking whose Room did not load still checks in, just without touching any room
        // status.
        if (booking.Room is not null)
            booking.Room.Status = RoomStatus.Occupied;

        await _db.SaveChangesAsync(cancellationToken);
        await _auditLog.LogOperationAsync(
            AuditActions.BookingCheckIn,
            $"เช็คอิน #{booking.Id} ห้อง {booking.Room?.RoomNumber} — {booking.GuestName}",
            entityType: nameof(DailyBooking),
            entityId: booking.Id.ToString());
        return (true, null);
    }

    public async Task<(bool Success, string? Message)> CheckOutAsync(int id, CancellationToken cancellationToken = default)
    {
        var auth = await _auth.EnsureWriteAllowedAsync(cancellationToken);
        if (!auth.Ok) return auth;

        var booking = await _db.DailyBookings.Include(b => b.Room)
            .FirstOrDefaultAsync(b => b.Id == id, cancellationToken);
        if (booking is null)
            return (false, "ไม่พบการจอง");

        if (booking.Status != BookingStatus.CheckedIn)
            return (false, "เช็คเอาต์ได้เฉพาะห้องที่เช็คอินแล้ว");

        booking.Status = BookingStatus.CheckedOut;
        // The room goes to Cleaning. Availability only blocks Maintenance rooms and overlapping
        // stays, so a room in Cleaning still shows as free for new dates.
        if (booking.Room is not null)
            booking.Room.Status = RoomStatus.Cleaning;

        await _db.SaveChangesAsync(cancellationToken);
        await _auditLog.LogOperationAsync(
            AuditActions.BookingCheckOut,
            $"เช็คเอาต์ #{booking.Id} ห้อง {booking.Room?.RoomNumber} — {booking.GuestName}",
            entityType: nameof(DailyBooking),
            entityId: booking.Id.ToString());
        return (true, null);
    }

    public async Task<(bool Success, string? Message)> MarkPaidAsync(int id, CancellationToken cancellationToken = default)
    {
        var auth = await _auth.EnsureWriteAllowedAsync(cancellationToken);
        if (!auth.Ok) return auth;

        // Room is not included because payment never touches room status.
        var booking = await _db.DailyBookings.FirstOrDefaultAsync(b => b.Id == id, cancellationToken);
        if (booking is null)
            return (false, "ไม่พบการจอง");

        // Payment can be recorded for Reserved, CheckedIn or CheckedOut stays, but only once; PaidAt
        // is stored in UTC.
        if (booking.Status == BookingStatus.Cancelled)
            return (false, "การจองถูกยกเลิกแล้ว");

        // The first PaidAt is kept; a second call returns a message and leaves the timestamp
        // unchanged.
        if (booking.PaidAt.HasValue)
            return (false, "บันทึกชำระแล้ว");

        booking.PaidAt = DateTime.UtcNow;
        await _db.SaveChangesAsync(cancellationToken);
        await _auditLog.LogOperationAsync(
            AuditActions.BookingMarkPaid,
            $"บันทึกชำระจอง #{booking.Id} — {booking.GuestName}",
            entityType: nameof(DailyBooking),
            entityId: booking.Id.ToString());
        return (true, null);
    }

    public async Task<(bool Success, string? Message)> DeleteAsync(int id, CancellationToken cancellationToken = default)
    {
        var auth = await _auth.EnsurePermissionAsync(AppPermission.DeleteOrCancel, cancellationToken);
        if (!auth.Ok) return auth;

        var booking = await _db.DailyBookings.FirstOrDefaultAsync(b => b.Id == id, cancellationToken);
        if (booking is null)
            return (false, "ไม่พบการจอง");

        // Only finished records can be removed; a Reserved or CheckedIn booking must first be
        // cancelled or checked out.
        if (booking.Status is not (BookingStatus.Cancelled or BookingStatus.CheckedOut))
            return (false, "ลบได้เฉพาะรายการที่ยกเลิกหรือเช็คเอาต์แล้ว");

        // This is a hard delete. The audit entry after the save still reads Id and GuestName from
        // the in-memory entity.
        _db.DailyBookings.Remove(booking);
        await _db.SaveChangesAsync(cancellationToken);
        await _auditLog.LogOperationAsync(
            AuditActions.BookingDelete,
            $"ลบจอง #{booking.Id} — {booking.GuestName}",
            entityType: nameof(DailyBooking),
            entityId: booking.Id.ToString());
        return (true, null);
    }

    /// <summary>
    /// Checks run in a fixed order and the first failure's message is returned: date range, room
    /// exists, rental mode, clashing daily stays, active monthly contracts, guest chosen, guest
    /// active. On success it also applies the guest snapshot to the booking, which callers rely on
    /// before saving.
    /// </summary>
    private async Task<(bool Ok, string? Message)> ValidateBookingAsync(
        DailyBooking booking,
        int? excludeId,
        CancellationToken cancellationToken)
    {
        if (!DailyBookingRules.IsValidDateRange(booking.CheckInDate, booking.CheckOutDate))
            return (false, "วันเช็คเอาต์ต้องหลังวันเช็คอิน");

        var room = await _db.Rooms.FirstOrDefaultAsync(r => r.Id == booking.RoomId, cancellationToken);
        if (room is null)
            return (false, "ไม่พบห้องพัก");

        // Rooms marked Both pass here as well as DailyOnly ones.
        if (room.RentalMode == RentalMode.MonthlyOnly)
            return (false, "ห้องนี้รองรับเฉพาะรายเดือน");

        if (await HasOverlapAsync(booking.RoomId, booking.CheckInDate, booking.CheckOutDate, excludeId, cancellationToken))
            return (false, "ช่วงวันที่ทับซ้อนกับการจองอื่นในห้องนี้");

        if (await HasMonthlyContractOverlapAsync(booking.RoomId, booking.CheckInDate, booking.CheckOutDate, cancellationToken))
            return (false, "ช่วงวันที่ทับซ้อนกับสัญญารายเดือนในห้องนี้");

        // The negated pattern rejects a null GuestId as well as zero and negative values.
        if (booking.GuestId is not > 0)
            return (false, "กรุณาเลือกลูกค้า");

        // An inactive guest is reported the same way as a missing one.
        var guest = await _db.Guests.FirstOrDefaultAsync(g => g.Id == booking.GuestId && g.IsActive, cancellationToken);
        if (guest is null)
            return (false, "ไม่พบลูกค้าหรือถูกปิดใช้งาน");
        GuestService.ApplySnapshot(booking, guest);

        return (true, null);
    }

    private async Task<bool> HasOverlapAsync(
        int roomId,
        DateOnly checkIn,
        DateOnly checkOut,
        int? excludeId,
        CancellationToken cancellationToken)
    {
        // Uses the same half-open overlap test as GetRoomAvailabilityAsync, limited to one room
        // and evaluated in the database through AnyAsync.
        var query = _db.DailyBookings.Where(b =>
            b.RoomId == roomId
            && (b.Status == BookingStatus.Reserved || b.Status == BookingStatus.CheckedIn)
            && b.CheckInDate < checkOut
            && checkIn < b.CheckOutDate);

        if (excludeId is not null)
            query = query.Where(b => b.Id != excludeId.Value);

        return await query.AnyAsync(cancellationToken);
    }

    private async Task<bool> HasMonthlyContractOverlapAsync(
        int roomId,
        DateOnly checkIn,
        DateOnly checkOut,
        CancellationToken cancellationToken)
    {
        // All active contracts for the room are loaded, and the overlap test runs in memory
        // through MonthlyContractRules.RangesOverlap rather than in SQL.
        var contracts = await _db.MonthlyContracts.AsNoTracking()
            .Where(c => c.RoomId == roomId && c.Status == ContractStatus.Active)
            .ToListAsync(cancellationToken);

        return contracts.Any(c =>
            MonthlyContractRules.RangesOverlap(checkIn, checkOut, c.StartDate, c.EndDate));
    }

    private async Task<decimal?> CalculateTotalAsync(DailyBooking booking, CancellationToken cancellationToken)
    {
        var room = await _db.Rooms.AsNoTracking().FirstOrDefaultAsync(r => r.Id == booking.RoomId, cancellationToken);
        // A missing room or one with no DailyRate gives a null total, and the booking is then
        // saved without an amount.
        if (room?.DailyRate is null)
            return null;

        var nights = DailyBookingRules.CountNights(booking.CheckInDate, booking.CheckOutDate);
        return room.DailyRate.Value * nights;
    }

    /// <summary>
    /// The format uses the current culture, so the separator and the year follow that culture's
    /// settings.
    /// </summary>
    private static string FormatStayRange(DateOnly checkIn, DateOnly checkOut)
        => $"{checkIn:dd/MM/yyyy} – {checkOut:dd/MM/yyyy}";
}
