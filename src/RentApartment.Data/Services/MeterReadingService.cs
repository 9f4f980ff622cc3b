/*
 * Stores and reads monthly water and electricity meter readings per room and period through an EF
 * Core context, and checks with an authorization checker before each write. Reads use untracked
 * queries, while writes go through SaveAsync, which validates the period, the readings and the
 * room before it inserts or updates. UpsertAsync builds a reading from a room, a period and
 * current values, takes the previous values from the stored row or from the prior month via
 * GetSuggestedPreviousAsync, then calls SaveAsync and re-reads the result. SyncAsync runs
 * UpsertAsync item by item for one period and reports one result per room.
 */
using Microsoft.EntityFrameworkCore;
using RentApartment.Core.Entities;
using RentApartment.Core.Enums;
using RentApartment.Core.Models;
using RentApartment.Core.Rules;
using RentApartment.Core.Security;

namespace RentApartment.Data.Services;

public sealed class MeterReadingService : IMeterReadingService
{
    /// <summary>
    /// Shared by every method, and each write ends in its own SaveChangesAsync, so no single save
    /// spans several readings.
    /// </summary>
    private readonly RentApartmentDbContext _db;
    /// <summary>
    /// Consulted at the start of each write, and a refusal returns its message without touching the
    /// database.
    /// </summary>
    private readonly IAuthorizationChecker _auth;

    public MeterReadingService(RentApartmentDbContext db, IAuthorizationChecker auth)
    {
        _db = db;
        _auth = auth;
    }

    public async Task<IReadOnlyList<MeterReading>> GetAllAsync(
        MeterListFilter? filter = null,
        CancellationToken cancellationToken = default)
    {
        // Loads the room with each reading because the sort below orders by its room number; the
        // entities returned are not tracked by this context.
        IQueryable<MeterReading> query = _db.MeterReadings
            .AsNoTracking()
            .Include(m => m.Room);

        // Each filter applies only when set, so a year alone returns every month of that year and
        // a null filter returns all readings.
        if (filter?.ReadingYear is { } year)
            query = query.Where(m => m.ReadingYear == year);
        if (filter?.ReadingMonth is { } month)
            query = query.Where(m => m.ReadingMonth == month);

        // The newest period comes first, then rooms by number within each period.
        return await query
            .OrderByDescending(m => m.ReadingYear)
            .ThenByDescending(m => m.ReadingMonth)
            .ThenBy(m => m.Room.RoomNumber)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Returns null when no reading has this id.
    /// </summary>
    public async Task<MeterReading?> GetByIdAsync(int id, CancellationToken cancellationToken = default) =>
        await _db.MeterReadings
            .AsNoTracking()
            .Include(m => m.Room)
            .FirstOrDefaultAsync(m => m.Id == id, cancellationToken);

    /// <summary>
    /// Looks up by room and period, the same key SaveAsync treats as unique on insert; UpsertAsync
    /// uses it to re-read what it saved.
    /// </summary>
    public async Task<MeterReading?> GetByRoomPeriodAsync(
        int roomId,
        int year,
        int month,
        CancellationToken cancellationToken = default) =>
        await _db.MeterReadings
            .AsNoTracking()
            .Include(m => m.Room)
            .FirstOrDefaultAsync(
                m => m.RoomId == roomId && m.ReadingYear == year && m.ReadingMonth == month,
                cancellationToken);

    public async Task<MeterReadingSuggestion> GetSuggestedPreviousAsync(
        int roomId,
        int year,
        int month,
        CancellationToken cancellationToken = default)
    {
        // Only the single period returned by MeterReadingRules is searched, so if that month has
        // no reading the result is zero even when older months have readings.
        var (prevYear, prevMonth) = MeterReadingRules.GetPreviousMonth(year, month);
        MeterReading? prev = await _db.MeterReadings
            .AsNoTracking()
            .FirstOrDefaultAsync(
                m => m.RoomId == roomId && m.ReadingYear == prevYear && m.ReadingMonth == prevMonth,
                cancellationToken);

        // With no prior reading both suggestions are zero and SourceHint is left unset.
        if (prev is null)
        {
            return new MeterReadingSuggestion
            {
                WaterPreviousReading = 0,
                ElectricPreviousReading = 0,
            };
        }

        // Last month's current values become this month's previous values, and the hint pads the
        // month, so month 3 of 2024 shows as 03/2024.
        return new MeterReadingSuggestion
        {
            WaterPreviousReading = prev.WaterCurrentReading,
            ElectricPreviousReading = prev.ElectricCurrentReading,
            SourceHint = $"ดึงจากมิเตอร์ {prevMonth:00}/{prevYear}",
        };
    }

    /// <summary>
    /// Only rooms that take monthly contracts (MonthlyOnly or Both) are offered for readings.
    /// SaveAsync checks only that the room exists, not its mode.
    /// </summary>
    public async Task<IReadOnlyList<Room>> GetMeterableRoomsAsync(CancellationToken cancellationToken = default) =>
        await _db.Rooms
            .AsNoTracking()
            .Where(r => r.RentalMode == RentalMode.MonthlyOnly || r.RentalMode == RentalMode.Both)
            .OrderBy(r => r.Building)
            .ThenBy(r => r.Floor)
            .ThenBy(r => r.RoomNumber)
            .ToListAsync(cancellationToken);

    public async Task<(bool Success, string? Message)> SaveAsync(
        MeterReading reading,
        CancellationToken cancellationToken = default)
    {
        (bool allowed, string? authError) = await _auth.EnsureWriteAllowedAsync(cancellationToken);
        // The checks run in order (authorization, period, readings, room), and the first failure
        // returns its message before anything is saved.
        if (!allowed)
            return (false, authError);

        if (!MeterReadingRules.IsValidPeriod(reading.ReadingYear, reading.ReadingMonth))
            return (false, "งวดมิเตอร์ไม่ถูกต้อง");

        // Whether the previous and current values of both meters are acceptable is decided
        // entirely by MeterReadingRules.IsValidReadings.
        if (!MeterReadingRules.IsValidReadings(
                reading.WaterPreviousReading,
                reading.WaterCurrentReading,
                reading.ElectricPreviousReading,
                reading.ElectricCurrentReading))
        {
            return (false, "เลขมิเตอร์ปัจจุบันต้องไม่น้อยกว่าเดือนก่อน");
        }

        bool roomExists = await _db.Rooms.AnyAsync(r => r.Id == reading.RoomId, cancellationToken);
        if (!roomExists)
            return (false, "ไม่พบห้องพัก");

        // Blank or whitespace notes become null and others are trimmed, which changes the caller's
        // object, the same object that gets added on insert.
        reading.Notes = string.IsNullOrWhiteSpace(reading.Notes) ? null : reading.Notes.Trim();

        // A positive Id means an edit, and zero or less means an insert.
        if (reading.Id > 0)
        {
            MeterReading? existing = await _db.MeterReadings
                .FirstOrDefaultAsync(m => m.Id == reading.Id, cancellationToken);
            if (existing is null)
                return (false, "ไม่พบข้อมูลมิเตอร์");

            // An edit copies only the four readings and the notes, so the stored room and period
            // stay as they were, and no duplicate check runs on this path.
            existing.WaterPreviousReading = reading.WaterPreviousReading;
            existing.WaterCurrentReading = reading.WaterCurrentReading;
            existing.ElectricPreviousReading = reading.ElectricPreviousReading;
            existing.ElectricCurrentReading = reading.ElectricCurrentReading;
            existing.Notes = reading.Notes;
        }
        else
        {
            // An insert is refused when the room already has a reading for this period, and the
            // message points the caller to editing instead.
            bool duplicate = await _db.MeterReadings.AnyAsync(
                m => m.RoomId == reading.RoomId
                    && m.ReadingYear == reading.ReadingYear
                    && m.ReadingMonth == reading.ReadingMonth,
                cancellationToken);
            if (duplicate)
                return (false, "มีมิเตอร์งวดนี้ของห้องนี้อยู่แล้ว — ใช้แก้ไขแทน");

            // The caller's own object is added and becomes tracked by the context.
            _db.MeterReadings.Add(reading);
        }

        await _db.SaveChangesAsync(cancellationToken);
        return (true, null);
    }

    public async Task<(bool Success, string? Message, MeterReading? Saved)> UpsertAsync(
        int roomId,
        int year,
        int month,
        decimal waterCurrentReading,
        decimal electricCurrentReading,
        decimal? waterPreviousReading = null,
        decimal? electricPreviousReading = null,
        string? notes = null,
        CancellationToken cancellationToken = default)
    {
        (bool allowed, string? authError) = await _auth.EnsureWriteAllowedAsync(cancellationToken);
        // Authorization is checked before any lookup, and SaveAsync checks it again.
        if (!allowed)
            return (false, authError, null);

        if (!MeterReadingRules.IsValidPeriod(year, month))
            return (false, "งวดมิเตอร์ไม่ถูกต้อง", null);

        // A tracked lookup of the row for this room and period, whose Id later decides whether
        // SaveAsync edits or inserts.
        MeterReading? existing = await _db.MeterReadings
            .FirstOrDefaultAsync(
                m => m.RoomId == roomId && m.ReadingYear == year && m.ReadingMonth == month,
                cancellationToken);

        decimal water;
        decimal electric;

        // Caller values are used only when both are given; otherwise an existing row keeps its
        // stored previous values, and a single supplied one is ignored.
        if (waterPreviousReading is not null && electricPreviousReading is not null)
        {
            water = waterPreviousReading.Value;
            electric = electricPreviousReading.Value;
        }
        else if (existing is not null)
        {
            water = existing.WaterPreviousReading;
            electric = existing.ElectricPreviousReading;
        }
        else
        {
            // With no stored row, a supplied value still wins for its meter and the other falls
            // back to the suggestion; for example, water given as 120 with electric omitted gives
            // water 120 and electric from last month, or zero.
            MeterReadingSuggestion suggestion =
                await GetSuggestedPreviousAsync(roomId, year, month, cancellationToken);
            water = waterPreviousReading ?? suggestion.WaterPreviousReading;
            electric = electricPreviousReading ?? suggestion.ElectricPreviousReading;
        }

        // The Id of an existing row makes SaveAsync update it, while 0 makes it insert, and the
        // notes pass through unchanged for SaveAsync to trim.
        var reading = new MeterReading
        {
            Id = existing?.Id ?? 0,
            RoomId = roomId,
            ReadingYear = year,
            ReadingMonth = month,
            WaterPreviousReading = water,
            WaterCurrentReading = waterCurrentReading,
            ElectricPreviousReading = electric,
            ElectricCurrentReading = electricCurrentReading,
            Notes = notes,
        };

        (bool ok, string? error) = await SaveAsync(reading, cancellationToken);
        if (!ok)
            return (false, error, null);

        // Re-reads the row untracked with its room, so the caller gets the stored Id for both
        // inserts and edits.
        MeterReading? saved = await GetByRoomPeriodAsync(roomId, year, month, cancellationToken);
        return (true, null, saved);
    }

    public async Task<IReadOnlyList<MeterSyncResult>> SyncAsync(
        int year,
        int month,
        IReadOnlyList<MeterSyncItem> items,
        CancellationToken cancellationToken = default)
    {
        // An invalid period yields one failed result with RoomId 0, not one per item.
        if (!MeterReadingRules.IsValidPeriod(year, month))
        {
            return [new MeterSyncResult { RoomId = 0, Success = false, Error = "งวดมิเตอร์ไม่ถูกต้อง" }];
        }

        // No items means no results and no authorization check, since authorization happens inside
        // UpsertAsync.
        if (items.Count == 0)
            return [];

        var results = new List<MeterSyncResult>(items.Count);

        // Items run one at a time and each saves separately, so one failure does not stop the rest
        // and earlier saves stay; results follow input order, with MeterReadingId null on failure.
        foreach (MeterSyncItem item in items)
        {
            (bool ok, string? error, MeterReading? reading) = await UpsertAsync(
                item.RoomId,
                year,
                month,
                item.WaterCurrentReading,
                item.ElectricCurrentReading,
                item.WaterPreviousReading,
                item.ElectricPreviousReading,
                item.Notes,
                cancellationToken);

            results.Add(new MeterSyncResult
            {
                RoomId = item.RoomId,
                Success = ok,
                Error = error,
                MeterReadingId = reading?.Id,
            });
        }

        return results;
    }

    /// <summary>
    /// Deleting needs the DeleteOrCancel permission with write access, rather than the general
    /// write check alone.
    /// </summary>
    public async Task<(bool Success, string? Message)> DeleteAsync(
        int id,
        CancellationToken cancellationToken = default)
    {
        (bool allowed, string? authError) = await _auth.EnsurePermissionAsync(
            AppPermission.DeleteOrCancel,
            cancellationToken,
            requireWrite: true);
        if (!allowed)
            return (false, authError);

        MeterReading? reading = await _db.MeterReadings
            .FirstOrDefaultAsync(m => m.Id == id, cancellationToken);
        // An unknown id fails with a not-found message before anything is removed.
        if (reading is null)
            return (false, "ไม่พบข้อมูลมิเตอร์");

        _db.MeterReadings.Remove(reading);
        await _db.SaveChangesAsync(cancellationToken);
        return (true, null);
    }
}
