/*
 * Stores, lists, searches and deletes guest records, and assembles a guest's booking, contract and
 * bill history. Create, update and deactivate first ask IAuthorizationChecker whether writing is
 * allowed. They then validate only the name required for the guest's type, normalise text through
 * CopyEditableFields, save, and log the guest's display name and Id through IAuditLogService.
 * Deleting instead needs the DeleteOrCancel permission and is refused for a guest with any booking
 * or contract. Reads are untracked and share one ordering, by company or personal name and then
 * Id, and ApplySnapshot lets other code in the assembly copy a guest onto a daily booking.
 */
using Microsoft.EntityFrameworkCore;
using RentApartment.Core.Constants;
using RentApartment.Core.Display;
using RentApartment.Core.Entities;
using RentApartment.Core.Enums;
using RentApartment.Core.Models;
using RentApartment.Core.Rules;
using RentApartment.Core.Security;

namespace RentApartment.Data.Services;

/// <summary>
/// Guest records. Writes check authorization first, return (false, message) on a rule failure and
/// write an audit entry only after a successful save.
/// </summary>
public sealed class GuestService : IGuestService
{
    private readonly RentApartmentDbContext _db;
    private readonly IAuditLogService _auditLog;
    private readonly IAuthorizationChecker _auth;

    public GuestService(RentApartmentDbContext db, IAuditLogService auditLog, IAuthorizationChecker auth)
    {
        _db = db;
        _auditLog = auditLog;
        _auth = auth;
    }

    public async Task<IReadOnlyList<Guest>> GetAllAsync(CancellationToken cancellationToken = default)
    {
        return await OrderByName(_db.Guests.AsNoTracking()).ToListAsync(cancellationToken);
    }

    public async Task<IReadOnlyList<Guest>> GetActiveAsync(CancellationToken cancellationToken = default)
    {
        // Inactive guests are left out here and in search, but GetAllAsync and GetByIdAsync still
        // return them.
        return await OrderByName(_db.Guests.AsNoTracking().Where(g => g.IsActive)).ToListAsync(cancellationToken);
    }

    public async Task<IReadOnlyList<Guest>> SearchActiveAsync(
        string query,
        int maxResults = 20,
        CancellationToken cancellationToken = default)
    {
        // A blank query returns an empty list without touching the database.
        if (string.IsNullOrWhiteSpace(query))
            return [];

        // The pattern is sent as a parameter; both sides are lower-cased so the match ignores case.
        var pattern = $"%{query.Trim().ToLowerInvariant()}%";
        // For the query " AB " the pattern is "%ab%", which matches anywhere in a column; a column
        // that is null never matches, because LIKE on null is not true.
        var matches = _db.Guests.AsNoTracking()
            .Where(g => g.IsActive && (
                EF.Functions.Like(g.FullName!.ToLower(), pattern)
                || EF.Functions.Like(g.CompanyName!.ToLower(), pattern)
                || EF.Functions.Like(g.Phone!.ToLower(), pattern)
                || EF.Functions.Like(g.NationalId!.ToLower(), pattern)
                || EF.Functions.Like(g.TaxId!.ToLower(), pattern)));

        // Ordering comes before Take, so the result is the first maxResults matches by name rather
        // than an arbitrary subset.
        return await OrderByName(matches).Take(maxResults).ToListAsync(cancellationToken);
    }

    public async Task<Guest?> GetByIdAsync(int id, CancellationToken cancellationToken = default)
    {
        return await _db.Guests.AsNoTracking().FirstOrDefaultAsync(g => g.Id == id, cancellationToken);
    }

    public async Task<(bool Success, string Message)> CreateAsync(Guest guest, CancellationToken cancellationToken = default)
    {
        var auth = await _auth.EnsureWriteAllowedAsync(cancellationToken);
        if (!auth.Ok)
            return auth;

        var error = Validate(guest);
        if (error is not null)
            return (false, error);

        // Source and target are the same object, so the caller's guest is cleaned in place, with
        // blank text turned to null and the rest trimmed, before it is saved.
        CopyEditableFields(guest, guest);
        // A new guest always starts active, whatever the caller set.
        guest.IsActive = true;
        _db.Guests.Add(guest);
        // Saving assigns guest.Id on the passed object, which the audit entry and the caller then
        // read.
        await _db.SaveChangesAsync(cancellationToken);
        await _auditLog.LogOperationAsync(
            AuditActions.GuestCreate,
            $"เพิ่มลูกค้า {GuestRules.GetDisplayName(guest)}",
            nameof(Guest),
            guest.Id.ToString());
        return (true, "บันทึกลูกค้าแล้ว");
    }

    /// <summary>
    /// A guest made at the counter during a booking is always stored as an individual.
    /// </summary>
    public Task<(bool Success, string Message)> CreateWalkInAsync(Guest guest, CancellationToken cancellationToken = default)
    {
        // The type is changed on the caller's object before validation, so it stays Individual
        // even when creation fails; validation then demands a FullName.
        guest.GuestType = GuestType.Individual;
        return CreateAsync(guest, cancellationToken);
    }

    public async Task<(bool Success, string Message)> UpdateAsync(Guest guest, CancellationToken cancellationToken = default)
    {
        var auth = await _auth.EnsureWriteAllowedAsync(cancellationToken);
        if (!auth.Ok)
            return auth;

        // Loaded with tracking, so the copied fields are written by SaveChangesAsync.
        var existing = await _db.Guests.FirstOrDefaultAsync(g => g.Id == guest.Id, cancellationToken);
        if (existing is null)
            return (false, "ไม่พบลูกค้า");

        // An unknown Id is reported before validation, and validation runs on the incoming values,
        // not the stored ones.
        var error = Validate(guest);
        if (error is not null)
            return (false, error);

        // IsActive is not copied: deactivating has its own action.
        CopyEditableFields(existing, guest);
        await _db.SaveChangesAsync(cancellationToken);
        await _auditLog.LogOperationAsync(
            AuditActions.GuestUpdate,
            $"แก้ไขลูกค้า {GuestRules.GetDisplayName(existing)}",
            nameof(Guest),
            existing.Id.ToString());
        return (true, "บันทึกลูกค้าแล้ว");
    }

    public async Task<GuestHistorySummary?> GetHistoryAsync(int guestId, CancellationToken cancellationToken = default)
    {
        // Returns null for an unknown guest; an inactive guest still gets its history.
        var guest = await GetByIdAsync(guestId, cancellationToken);
        if (guest is null)
            return null;

        var bookings = await _db.DailyBookings.AsNoTracking()
            .Include(b => b.Room)
            .Where(b => b.GuestId == guestId)
            .OrderByDescending(b => b.CheckInDate)
            .ToListAsync(cancellationToken);

        var contracts = await _db.MonthlyContracts.AsNoTracking()
            .Include(c => c.Room)
            .Where(c => c.GuestId == guestId)
            .OrderByDescending(c => c.StartDate)
            .ToListAsync(cancellationToken);

        // Bills are found through the guest's contracts, so a guest with no contracts gets an
        // empty bill list.
        var contractIds = contracts.Select(c => c.Id).ToList();
        var bills = await _db.MonthlyBills.AsNoTracking()
            .Include(b => b.MonthlyContract!).ThenInclude(c => c.Room)
            .Where(b => contractIds.Contains(b.MonthlyContractId))
            .OrderByDescending(b => b.BillingYear)
            .ThenByDescending(b => b.BillingMonth)
            .ToListAsync(cancellationToken);

        // The counts cover every record whatever its status; the Room and MonthlyContract
        // navigations are dereferenced with ! and rely on the Include calls above.
        return new GuestHistorySummary
        {
            Guest = guest,
            DailyBookingCount = bookings.Count,
            ContractCount = contracts.Count,
            MonthlyBillCount = bills.Count,
            // Revenue counts only what was paid: paid, non-cancelled stays and Paid bills.
            TotalDailyRevenue = bookings
                .Where(b => b.PaidAt.HasValue && b.Status != BookingStatus.Cancelled)
                .Sum(DailyBillDisplay.GetTotalAmount),
            TotalMonthlyRevenue = bills.Where(b => b.Status == BillStatus.Paid).Sum(b => b.TotalAmount),
            DailyBookings = bookings.Select(b => new GuestHistoryBookingItem(
                b.Id, b.Room!.RoomNumber, b.CheckInDate, b.CheckOutDate, b.Status,
                DailyBillDisplay.GetTotalAmount(b), b.PaidAt)).ToList(),
            Contracts = contracts.Select(c => new GuestHistoryContractItem(
                c.Id, c.Room!.RoomNumber, c.StartDate, c.EndDate, c.Status, c.MonthlyRent)).ToList(),
            MonthlyBills = bills.Select(b => new GuestHistoryBillItem(
                b.Id, b.MonthlyContract!.Room!.RoomNumber, b.BillingYear, b.BillingMonth, b.Status,
                b.TotalAmount, b.PaidAt)).ToList(),
        };
    }

    /// <summary>
    /// Deactivating a guest that is already inactive succeeds again and writes another entry, which
    /// uses the GuestUpdate action.
    /// </summary>
    public async Task<(bool Success, string Message)> DeactivateAsync(int id, CancellationToken cancellationToken = default)
    {
        var auth = await _auth.EnsureWriteAllowedAsync(cancellationToken);
        if (!auth.Ok)
            return auth;

        var guest = await _db.Guests.FirstOrDefaultAsync(g => g.Id == id, cancellationToken);
        if (guest is null)
            return (false, "ไม่พบลูกค้า");

        guest.IsActive = false;
        await _db.SaveChangesAsync(cancellationToken);
        await _auditLog.LogOperationAsync(
            AuditActions.GuestUpdate,
            $"ปิดใช้งานลูกค้า {GuestRules.GetDisplayName(guest)}",
            nameof(Guest),
            guest.Id.ToString());
        return (true, "ปิดใช้งานลูกค้าแล้ว");
    }

    public async Task<(bool Success, string Message)> DeleteAsync(int id, CancellationToken cancellationToken = default)
    {
        // Deletion asks for DeleteOrCancel, which PermissionRules gives to Admin, Owner and
        // Manager but not to Employee.
        var auth = await _auth.EnsurePermissionAsync(AppPermission.DeleteOrCancel, cancellationToken);
        if (!auth.Ok)
            return auth;

        var guest = await _db.Guests.FirstOrDefaultAsync(g => g.Id == id, cancellationToken);
        if (guest is null)
            return (false, "ไม่พบลูกค้า");

        // A guest with any stay or contract keeps its history; it can only be deactivated.
        var hasHistory = await _db.DailyBookings.AnyAsync(b => b.GuestId == id, cancellationToken)
            || await _db.MonthlyContracts.AnyAsync(c => c.GuestId == id, cancellationToken);
        if (hasHistory)
            return (false, "ลูกค้ามีประวัติการจองหรือสัญญา — ลบไม่ได้ ให้ปิดใช้งานแทน");

        _db.Guests.Remove(guest);
        await _db.SaveChangesAsync(cancellationToken);
        // The removed entity still holds its name and Id, which this entry reads after the save.
        await _auditLog.LogOperationAsync(
            AuditActions.GuestDelete,
            $"ลบลูกค้า {GuestRules.GetDisplayName(guest)}",
            nameof(Guest),
            guest.Id.ToString());
        return (true, "ลบลูกค้าแล้ว");
    }

    /// <summary>
    /// Copies the guest's id, display name and primary phone onto the booking as a snapshot taken
    /// at validation time.
    /// </summary>
    internal static void ApplySnapshot(DailyBooking booking, Guest guest)
    {
        // The name and phone are copied values, so later edits to the guest do not change the
        // booking; a blank name becomes an empty string and a blank phone becomes null.
        booking.GuestId = guest.Id;
        booking.GuestName = GuestRules.GetDisplayName(guest);
        booking.GuestPhone = GuestRules.GetPrimaryPhone(guest);
    }

    /// <summary>
    /// Companies sort by CompanyName and everyone else by FullName under one key; Id breaks ties,
    /// so equal names keep a fixed order.
    /// </summary>
    private static IQueryable<Guest> OrderByName(IQueryable<Guest> guests) =>
        guests.OrderBy(g => g.GuestType == GuestType.Company ? g.CompanyName : g.FullName).ThenBy(g => g.Id);

    /// <summary>
    /// A company is named by CompanyName, anyone else by FullName.
    /// </summary>
    private static string? Validate(Guest guest)
    {
        // Only the name for the guest's type is required: a company may lack a FullName and a
        // person may lack a CompanyName, and no other field is checked.
        if (guest.GuestType == GuestType.Company)
            return string.IsNullOrWhiteSpace(guest.CompanyName) ? "กรุณาระบุชื่อบริษัท" : null;

        return string.IsNullOrWhiteSpace(guest.FullName) ? "กรุณาระบุชื่อ-นามสกุล" : null;
    }

    /// <summary>
    /// Copies the editable fields; blank text is stored as null and the rest trimmed.
    /// </summary>
    private static void CopyEditableFields(Guest target, Guest source)
    {
        // Id and IsActive are not copied; the caller decides those.
        target.GuestType = source.GuestType;
        target.FullName = Clean(source.FullName);
        target.NationalId = Clean(source.NationalId);
        target.CompanyName = Clean(source.CompanyName);
        target.TaxId = Clean(source.TaxId);
        target.CompanyBranchType = source.CompanyBranchType;
        target.BranchCode = Clean(source.BranchCode);
        target.BranchName = Clean(source.BranchName);
        target.ContactPersonName = Clean(source.ContactPersonName);
        target.Phone = Clean(source.Phone);
        target.Email = Clean(source.Email);
        target.AddressLine = Clean(source.AddressLine);
        target.SubDistrict = Clean(source.SubDistrict);
        target.District = Clean(source.District);
        target.Province = Clean(source.Province);
        target.PostalCode = Clean(source.PostalCode);
        target.Notes = Clean(source.Notes);
    }

    /// <summary>
    /// For example, "  081-234-5678 " becomes "081-234-5678" and "   " becomes null.
    /// </summary>
    private static string? Clean(string? value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();
}
