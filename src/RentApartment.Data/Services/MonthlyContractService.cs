/*
 * Manages monthly rental contracts and keeps each room's occupancy status in step with them. Reads
 * return untracked contracts and rooms, and the availability check rates every monthly-rentable
 * room against active contracts and live daily bookings for a requested period. Every write first
 * passes an authorization check, then validates against the database, changes tracked entities,
 * saves once and only then writes an audit entry. Creating, moving, terminating and ending a
 * contract mark rooms Occupied or Available, and a room is freed only when no other active
 * contract still holds it.
 */
using Microsoft.EntityFrameworkCore;
using RentApartment.Core.Constants;
using RentApartment.Core.Entities;
using RentApartment.Core.Enums;
using RentApartment.Core.Models;
using RentApartment.Core.Rules;
using RentApartment.Core.Security;

namespace RentApartment.Data.Services;

public sealed class MonthlyContractService : IMonthlyContractService
{
    /// <summary>
    /// Shared by every method; writes build up tracked changes on this context and commit them with
    /// a single SaveChangesAsync per operation.
    /// </summary>
    private readonly RentApartmentDbContext _db;
    private readonly IAuditLogService _auditLog;
    /// <summary>
    /// Gates every write: Create and Update ask only for write access, while Terminate, End and
    /// Delete ask for a specific permission.
    /// </summary>
    private readonly IAuthorizationChecker _auth;

    public MonthlyContractService(RentApartmentDbContext db, IAuditLogService auditLog, IAuthorizationChecker auth)
    {
        _db = db;
        _auditLog = auditLog;
        _auth = auth;
    }

    public async Task<IReadOnlyList<MonthlyContract>> GetAllAsync(CancellationToken cancellationToken = default)
    {
        // Newest contracts come first, and contracts that start on the same date are ordered by
        // room number; Room and Guest are loaded for display.
        return await _db.MonthlyContracts
            .AsNoTracking()
            .Include(c => c.Room)
            .Include(c => c.Guest)
            .OrderByDescending(c => c.StartDate)
            .ThenBy(c => c.Room.RoomNumber)
            .ToListAsync(cancellationToken);
    }

    public async Task<MonthlyContract?> GetByIdAsync(int id, CancellationToken cancellationToken = default)
    {
        return await _db.MonthlyContracts
            .AsNoTracking()
            .Include(c => c.Room)
            .Include(c => c.Guest)
            .FirstOrDefaultAsync(c => c.Id == id, cancellationToken);
    }

    public async Task<IReadOnlyList<Room>> GetMonthlyRentableRoomsAsync(
        CancellationToken cancellationToken = default)
    {
        // Keeps rooms whose RentalMode allows monthly renting, grouped by building, then floor,
        // then room number; the availability check reuses this list and its order.
        return await _db.Rooms
            .AsNoTracking()
            .Where(r => r.RentalMode == RentalMode.MonthlyOnly
                || r.RentalMode == RentalMode.Both)
            .OrderBy(r => r.Building)
            .ThenBy(r => r.Floor)
            .ThenBy(r => r.RoomNumber)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Returns one entry per monthly-rentable room in the same order, or an empty list when there
    /// are no such rooms or the range is invalid. A null endDate means an open-ended contract.
    /// excludeContractId lets an edit screen ignore the contract being edited.
    /// </summary>
    public async Task<IReadOnlyList<RoomAvailabilityInfo>> GetRoomAvailabilityAsync(
        DateOnly startDate,
        DateOnly? endDate,
        int? excludeContractId = null,
        CancellationToken cancellationToken = default)
    {
        var rooms = await GetMonthlyRentableRoomsAsync(cancellationToken);
        if (rooms.Count == 0 || !MonthlyContractRules.IsValidDateRange(startDate, endDate))
        {
            return Array.Empty<RoomAvailabilityInfo>();
        }

        var roomIds = rooms.Select(r => r.Id).ToList();
        // An open end is treated as the largest date, so any live booking that checks out after
        // startDate counts as a conflict.
        var contractEnd = endDate ?? DateOnly.MaxValue;

        // Every active contract for these rooms is loaded regardless of dates; overlap is tested
        // in memory below with the same rule that validation uses.
        var activeContracts = await _db.MonthlyContracts
            .AsNoTracking()
            .Where(c => c.Status == ContractStatus.Active && roomIds.Contains(c.RoomId))
            .Select(c => new
            {
                c.Id,
                c.RoomId,
                c.StartDate,
                c.EndDate,
                c.TenantName,
            })
            .ToListAsync(cancellationToken);

        if (excludeContractId is not null)
        {
            // Filtered after loading, so the excluded contract is left out of conflicts while the
            // query itself stays the same.
            activeContracts = activeContracts.Where(c => c.Id != excludeContractId.Value).ToList();
        }

        // The comparisons are strict on both ends, so a booking whose check-out day equals the
        // contract start day does not conflict. Neither does one that checks in on the contract
        // end day. Only Reserved and CheckedIn bookings count.
        var dailyBookings = await _db.DailyBookings
            .AsNoTracking()
            .Where(b => roomIds.Contains(b.RoomId)
                && (b.Status == BookingStatus.Reserved || b.Status == BookingStatus.CheckedIn)
                && b.CheckInDate < contractEnd
                && startDate < b.CheckOutDate)
            .Select(b => new
            {
                b.RoomId,
                b.GuestName,
                b.CheckInDate,
                b.CheckOutDate,
                b.Status,
            })
            .ToListAsync(cancellationToken);

        // Each room is judged in a fixed order: maintenance, then an overlapping contract, then an
        // overlapping daily booking, then available. The first match wins, so a room under
        // maintenance never reports its contracts or bookings.
        return rooms.Select(room =>
        {
            if (room.Status == RoomStatus.Maintenance)
            {
                return new RoomAvailabilityInfo
                {
                    RoomId = room.Id,
                    IsAvailable = false,
                    StatusLabel = "ซ่อมบำรุง",
                    Detail = "ห้องอยู่ระหว่างซ่อมบำรุง",
                };
            }

            // When several contracts overlap, the one that starts earliest is reported. For
            // example, a request from the 1st with no end, against contracts starting on the 5th
            // and the 20th, shows the one from the 5th.
            var contractConflict = activeContracts
                .Where(c => c.RoomId == room.Id
                    && MonthlyContractRules.RangesOverlap(startDate, endDate, c.StartDate, c.EndDate))
                .OrderBy(c => c.StartDate)
                .FirstOrDefault();

            if (contractConflict is not null)
            {
                return new RoomAvailabilityInfo
                {
                    RoomId = room.Id,
                    IsAvailable = false,
                    StatusLabel = "มีสัญญา",
                    Detail = $"{contractConflict.TenantName} · {FormatContractRange(contractConflict.StartDate, contractConflict.EndDate)}",
                };
            }

            // The bookings were already filtered by date and status in the query, so only the room
            // is matched here; the booking with the earliest check-in is reported.
            var bookingConflict = dailyBookings
                .Where(b => b.RoomId == room.Id)
                .OrderBy(b => b.CheckInDate)
                .FirstOrDefault();

            if (bookingConflict is not null)
            {
                // The label tells a guest who is checked in now apart from one who only holds a
                // reservation.
                var label = bookingConflict.Status == BookingStatus.CheckedIn ? "มีผู้พัก (รายวัน)" : "จองรายวัน";
                return new RoomAvailabilityInfo
                {
                    RoomId = room.Id,
                    IsAvailable = false,
                    StatusLabel = label,
                    Detail = $"{bookingConflict.GuestName} · {FormatDailyRange(bookingConflict.CheckInDate, bookingConflict.CheckOutDate)}",
                };
            }

            return new RoomAvailabilityInfo
            {
                RoomId = room.Id,
                IsAvailable = true,
                StatusLabel = "ว่าง",
            };
        }).ToList();
    }

    /// <summary>
    /// Returns the auth failure or the first validation message unchanged. On success the contract
    /// is stored as Active and its room is marked Occupied.
    /// </summary>
    public async Task<(bool Success, string? Message)> CreateAsync(
        MonthlyContract contract,
        CancellationToken cancellationToken = default)
    {
        var auth = await _auth.EnsureWriteAllowedAsync(cancellationToken);
        if (!auth.Ok) return auth;

        // Validation also overwrites GuestId, TenantName and TenantPhone from the stored guest, so
        // values the caller puts in those fields are replaced.
        var validation = await ValidateContractAsync(contract, excludeId: null, cancellationToken);
        if (!validation.Success)
        {
            return validation;
        }

        // Any status the caller supplied is ignored; a new contract always starts Active.
        contract.Status = ContractStatus.Active;
        _db.MonthlyContracts.Add(contract);

        // FirstAsync cannot fail here because validation has just confirmed that this room exists.
        var room = await _db.Rooms.FirstAsync(r => r.Id == contract.RoomId, cancellationToken);
        room.Status = RoomStatus.Occupied;

        // The contract insert and the room status change are committed together. The audit entry
        // is written after the save, so it uses the contract's Id as saved.
        await _db.SaveChangesAsync(cancellationToken);
        await _auditLog.LogOperationAsync(
            AuditActions.ContractCreate,
            $"สร้างสัญญา #{contract.Id} — {contract.TenantName}",
            "MonthlyContract",
            contract.Id.ToString());
        return (true, null);
    }

    /// <summary>
    /// Only contracts whose current status passes CanEdit may change. The stored entity is updated
    /// field by field from the incoming object and is never replaced, so its Status and Id stay as
    /// they are.
    /// </summary>
    public async Task<(bool Success, string? Message)> UpdateAsync(
        MonthlyContract contract,
        CancellationToken cancellationToken = default)
    {
        var auth = await _auth.EnsureWriteAllowedAsync(cancellationToken);
        if (!auth.Ok) return auth;

        var existing = await _db.MonthlyContracts
            .Include(c => c.Room)
            .FirstOrDefaultAsync(c => c.Id == contract.Id, cancellationToken);

        if (existing is null)
        {
            return (false, "ไม่พบสัญญา");
        }

        if (!MonthlyContractRules.CanEdit(existing.Status))
        {
            return (false, "แก้ไขได้เฉพาะสัญญาที่กำลังเช่า");
        }

        // Passing this contract's Id keeps its own stored row from counting as an overlap with
        // itself.
        var validation = await ValidateContractAsync(contract, excludeId: contract.Id, cancellationToken);
        if (!validation.Success)
        {
            return validation;
        }

        // Captured before RoomId is overwritten, so a room move can be detected and the old room
        // released.
        var oldRoomId = existing.RoomId;

        existing.RoomId = contract.RoomId;
        existing.GuestId = contract.GuestId;
        existing.TenantName = contract.TenantName;
        existing.TenantPhone = contract.TenantPhone;
        existing.StartDate = contract.StartDate;
        existing.EndDate = contract.EndDate;
        existing.MonthlyRent = contract.MonthlyRent;
        existing.Deposit = contract.Deposit;
        existing.CommonAreaFee = contract.CommonAreaFee;
        existing.ParkingFee = contract.ParkingFee;
        existing.GarbageFee = contract.GarbageFee;
        existing.OtherMonthlyFee = contract.OtherMonthlyFee;
        // A description made only of whitespace is stored as null; any other text is trimmed.
        existing.OtherMonthlyFeeDescription = string.IsNullOrWhiteSpace(contract.OtherMonthlyFeeDescription)
            ? null
            : contract.OtherMonthlyFeeDescription.Trim();
        // TenantName and TenantPhone copied above come from the guest snapshot taken during
        // validation, not from the caller's text.
        existing.Notes = contract.Notes;

        // Room statuses change only when the room changes. The old room is freed only if no other
        // active contract holds it, and the new room becomes Occupied whatever status it had
        // before.
        if (oldRoomId != contract.RoomId)
        {
            await ReleaseRoomIfNoActiveContractAsync(oldRoomId, existing.Id, cancellationToken);
            var newRoom = await _db.Rooms.FirstAsync(r => r.Id == contract.RoomId, cancellationToken);
            newRoom.Status = RoomStatus.Occupied;
        }

        await _db.SaveChangesAsync(cancellationToken);
        await _auditLog.LogOperationAsync(
            AuditActions.ContractUpdate,
            $"แก้ไขสัญญา #{existing.Id} — {existing.TenantName}",
            "MonthlyContract",
            existing.Id.ToString());
        return (true, null);
    }

    public async Task<(bool Success, string? Message)> TerminateAsync(
        int id,
        CancellationToken cancellationToken = default)
    {
        // Terminate, End and Delete all require the DeleteOrCancel permission with requireWrite
        // set. Create and Update need only write access.
        var auth = await _auth.EnsurePermissionAsync(AppPermission.DeleteOrCancel, cancellationToken, requireWrite: true);
        if (!auth.Ok) return auth;

        var contract = await _db.MonthlyContracts
            .Include(c => c.Room)
            .FirstOrDefaultAsync(c => c.Id == id, cancellationToken);

        if (contract is null)
        {
            return (false, "ไม่พบสัญญา");
        }

        if (contract.Status != ContractStatus.Active)
        {
            return (false, "ยกเลิกได้เฉพาะสัญญาที่กำลังเช่า");
        }

        contract.Status = ContractStatus.Terminated;
        contract.EndDate = DateOnly.FromDateTime(DateTime.Today);

        // The helper has already set a tracked Occupied room to Available when it returns true;
        // this block applies the same rule to the room loaded with the contract.
        var released = await ReleaseRoomIfNoActiveContractAsync(contract.RoomId, contract.Id, cancellationToken);

        if (released && contract.Room is not null && contract.Room.Status == RoomStatus.Occupied)
        {
            contract.Room.Status = RoomStatus.Available;
        }

        await _db.SaveChangesAsync(cancellationToken);
        await _auditLog.LogOperationAsync(
            AuditActions.ContractTerminate,
            $"ยกเลิกสัญญา #{contract.Id} — {contract.TenantName}",
            "MonthlyContract",
            contract.Id.ToString());
        return (true, null);
    }

    /// <summary>
    /// Closes an active contract at its normal end. Unlike Terminate, it keeps an end date that is
    /// already today or earlier.
    /// </summary>
    public async Task<(bool Success, string? Message)> EndAsync(
        int id,
        CancellationToken cancellationToken = default)
    {
        var auth = await _auth.EnsurePermissionAsync(AppPermission.DeleteOrCancel, cancellationToken, requireWrite: true);
        if (!auth.Ok) return auth;

        var contract = await _db.MonthlyContracts
            .Include(c => c.Room)
            .FirstOrDefaultAsync(c => c.Id == id, cancellationToken);

        if (contract is null)
        {
            return (false, "ไม่พบสัญญา");
        }

        if (contract.Status != ContractStatus.Active)
        {
            return (false, "ปิดสัญญาได้เฉพาะสถานะกำลังเช่า");
        }

        contract.Status = ContractStatus.Ended;
        // Only a missing or future end date is clamped. A contract ending on the 10th that is
        // closed on the 25th keeps the 10th, and one ending on the 30th that is closed on the 25th
        // gets the 25th.
        if (contract.EndDate is null || contract.EndDate > DateOnly.FromDateTime(DateTime.Today))
        {
            contract.EndDate = DateOnly.FromDateTime(DateTime.Today);
        }

        var released = await ReleaseRoomIfNoActiveContractAsync(contract.RoomId, contract.Id, cancellationToken);

        if (released && contract.Room is not null && contract.Room.Status == RoomStatus.Occupied)
        {
            contract.Room.Status = RoomStatus.Available;
        }

        await _db.SaveChangesAsync(cancellationToken);
        await _auditLog.LogOperationAsync(
            AuditActions.ContractEnd,
            $"ครบสัญญา #{contract.Id} — {contract.TenantName}",
            "MonthlyContract",
            contract.Id.ToString());
        return (true, null);
    }

    /// <summary>
    /// Allowed only for contracts that are Ended or Terminated, and only when every bill they have
    /// is Cancelled.
    /// </summary>
    public async Task<(bool Success, string? Message)> DeleteAsync(int id, CancellationToken cancellationToken = default)
    {
        var auth = await _auth.EnsurePermissionAsync(AppPermission.DeleteOrCancel, cancellationToken, requireWrite: true);
        if (!auth.Ok) return auth;

        var contract = await _db.MonthlyContracts.FirstOrDefaultAsync(c => c.Id == id, cancellationToken);
        if (contract is null)
        {
            return (false, "ไม่พบสัญญา");
        }

        if (contract.Status is not (ContractStatus.Ended or ContractStatus.Terminated))
        {
            return (false, "ลบได้เฉพาะสัญญาที่ปิดหรือยกเลิกแล้ว");
        }

        // Any bill that is not Cancelled blocks deletion; the second query only picks which
        // message to return, depending on whether one of them is Paid.
        var hasActiveBills = await _db.MonthlyBills
            .AnyAsync(b => b.MonthlyContractId == id && b.Status != BillStatus.Cancelled, cancellationToken);
        if (hasActiveBills)
        {
            var hasPaidBills = await _db.MonthlyBills
                .AnyAsync(b => b.MonthlyContractId == id && b.Status == BillStatus.Paid, cancellationToken);
            return hasPaidBills
                ? (false, "มีบิลที่ชำระแล้ว — ลบบิลไม่ได้")
                : (false, "มีบิลที่ยังไม่ยกเลิก — ยกเลิกบิลก่อน");
        }

        // By this point every bill left is Cancelled. They are removed in the same save as the
        // contract.
        var bills = await _db.MonthlyBills
            .Where(b => b.MonthlyContractId == id)
            .ToListAsync(cancellationToken);
        if (bills.Count > 0)
        {
            _db.MonthlyBills.RemoveRange(bills);
        }

        _db.MonthlyContracts.Remove(contract);
        await _db.SaveChangesAsync(cancellationToken);
        await _auditLog.LogOperationAsync(
            AuditActions.ContractDelete,
            $"ลบสัญญา #{contract.Id} — {contract.TenantName}",
            "MonthlyContract",
            contract.Id.ToString());
        return (true, null);
    }

    /// <summary>
    /// Copies the guest's display name and primary phone onto the contract as a snapshot taken at
    /// validation time; later edits to the guest leave saved contracts unchanged.
    /// </summary>
    internal static void ApplyTenantSnapshot(MonthlyContract contract, Guest guest)
    {
        contract.GuestId = guest.Id;
        contract.TenantName = GuestRules.GetDisplayName(guest);
        contract.TenantPhone = GuestRules.GetPrimaryPhone(guest);
    }

    /// <summary>
    /// Checks run in a fixed order and stop at the first failure. Field checks that need no data
    /// come before the room and guest lookups, and the two overlap queries come last. A successful
    /// run also mutates the contract through ApplyTenantSnapshot.
    /// </summary>
    private async Task<(bool Success, string? Error)> ValidateContractAsync(
        MonthlyContract contract,
        int? excludeId,
        CancellationToken cancellationToken)
    {
        if (!MonthlyContractRules.IsValidDateRange(contract.StartDate, contract.EndDate))
        {
            return (false, "วันสิ้นสัญญาต้องหลังวันเริ่มสัญญา");
        }

        if (contract.MonthlyRent < 0)
        {
            return (false, "ค่าเช่ารายเดือนต้องไม่ติดลบ");
        }

        // A null deposit is allowed; only a negative value is refused.
        if (contract.Deposit is { } deposit && deposit < 0)
        {
            return (false, "เงินประกันต้องไม่ติดลบ");
        }

        if (!MonthlyContractRules.AreMonthlyFeesValid(
                contract.CommonAreaFee,
                contract.ParkingFee,
                contract.GarbageFee,
                contract.OtherMonthlyFee))
        {
            return (false, "ค่าใช้จ่ายรายเดือนต้องไม่ติดลบ");
        }

        // An amount for other fees needs a description; a zero or negative amount passes this
        // check without one.
        if (contract.OtherMonthlyFee > 0 && string.IsNullOrWhiteSpace(contract.OtherMonthlyFeeDescription))
        {
            return (false, "กรุณาระบุรายละเอียดค่าอื่น ๆ จากสัญญา");
        }

        var room = await _db.Rooms.FirstOrDefaultAsync(r => r.Id == contract.RoomId, cancellationToken);
        if (room is null)
        {
            return (false, "ไม่พบห้องพัก");
        }

        // Both MonthlyOnly and Both rooms are accepted. Only DailyOnly rooms are
        // refused.
        if (room.RentalMode == RentalMode.DailyOnly)
        {
            return (false, "ห้องนี้รองรับเฉพาะรายวัน");
        }

        // Both a null id and a non-positive id mean that no tenant was chosen.
        if (contract.GuestId is null or <= 0)
        {
            return (false, "กรุณาเลือกผู้เช่า");
        }

        // A guest that exists but is inactive is refused with the same message as a guest that is
        // missing.
        var guest = await _db.Guests.FirstOrDefaultAsync(g => g.Id == contract.GuestId && g.IsActive, cancellationToken);
        if (guest is null)
        {
            return (false, "ไม่พบผู้เช่าหรือถูกปิดใช้งาน");
        }

        ApplyTenantSnapshot(contract, guest);

        // Contract overlap is tested before daily bookings, so when both clash the contract
        // message is the one returned.
        if (await HasContractOverlapAsync(contract.RoomId, contract.StartDate, contract.EndDate, excludeId, cancellationToken))
        {
            return (false, "ช่วงสัญญาทับซ้อนกับสัญญารายเดือนอื่นในห้องนี้");
        }

        if (await HasDailyBookingOverlapAsync(contract.RoomId, contract.StartDate, contract.EndDate, cancellationToken))
        {
            return (false, "ช่วงสัญญาทับซ้อนกับการจองรายวันในห้องนี้");
        }

        return (true, null);
    }

    /// <summary>
    /// Loads every active contract for the room except excludeId and tests overlap in memory with
    /// RangesOverlap; contracts that are not Active never block.
    /// </summary>
    private async Task<bool> HasContractOverlapAsync(
        int roomId,
        DateOnly startDate,
        DateOnly? endDate,
        int? excludeId,
        CancellationToken cancellationToken)
    {
        var query = _db.MonthlyContracts
            .AsNoTracking()
            .Where(c => c.RoomId == roomId && c.Status == ContractStatus.Active);

        if (excludeId.HasValue)
        {
            query = query.Where(c => c.Id != excludeId.Value);
        }

        var contracts = await query.ToListAsync(cancellationToken);

        return contracts.Any(c => MonthlyContractRules.RangesOverlap(
            startDate,
            endDate,
            c.StartDate,
            c.EndDate));
    }

    private async Task<bool> HasDailyBookingOverlapAsync(
        int roomId,
        DateOnly startDate,
        DateOnly? endDate,
        CancellationToken cancellationToken)
    {
        // Uses the same strict comparisons and the same open-end handling as the availability
        // query, so the two checks agree on what counts as a clash.
        var contractEnd = endDate ?? DateOnly.MaxValue;

        return await _db.DailyBookings
            .AsNoTracking()
            .AnyAsync(b => b.RoomId == roomId
                && (b.Status == BookingStatus.Reserved || b.Status == BookingStatus.CheckedIn)
                && b.CheckInDate < contractEnd
                && startDate < b.CheckOutDate,
                cancellationToken);
    }

    /// <summary>
    /// Only a room in Occupied status is switched to Available. Maintenance and other statuses are
    /// left as they are. Nothing changes, and false is returned, while another active contract
    /// holds the room.
    /// </summary>
    private async Task<bool> ReleaseRoomIfNoActiveContractAsync(
        int roomId,
        int excludeContractId,
        CancellationToken cancellationToken)
    {
        // The contract being closed or moved is still Active in the database until the caller
        // saves, so it has to be excluded here or it would always block the release.
        var hasOtherActive = await _db.MonthlyContracts
            .AnyAsync(c => c.RoomId == roomId && c.Id != excludeContractId && c.Status == ContractStatus.Active, cancellationToken);

        if (hasOtherActive)
        {
            return false;
        }

        var room = await _db.Rooms.FirstOrDefaultAsync(r => r.Id == roomId, cancellationToken);
        if (room is not null && room.Status == RoomStatus.Occupied)
        {
            room.Status = RoomStatus.Available;
        }

        // True means no other active contract holds the room, even when the room was missing or
        // was not Occupied and nothing changed.
        return true;
    }

    /// <summary>
    /// Formats both dates as day/month/year; a contract with no end date shows a fixed text instead
    /// of a second date.
    /// </summary>
    private static string FormatContractRange(DateOnly startDate, DateOnly? endDate)
    {
        if (endDate is null)
        {
            return $"{startDate:dd/MM/yyyy} – ไม่กำหนด";
        }

        return $"{startDate:dd/MM/yyyy} – {endDate.Value:dd/MM/yyyy}";
    }

    /// <summary>
    /// Used for daily bookings, which always have both a check-in date and a check-out date.
    /// </summary>
    private static string FormatDailyRange(DateOnly checkIn, DateOnly checkOut)
    {
        return $"{checkIn:dd/MM/yyyy} – {checkOut:dd/MM/yyyy}";
    }
}
