/*
 * Reads, seeds and edits the apartment profile stored in the Properties table. GetDefaultAsync and
 * EnsureDefaultAsync both pick the lowest-Id row, but only GetDefaultAsync filters on IsActive and
 * skips change tracking. EnsureDefaultAsync inserts a row built from configured seed values when
 * the table is empty. The two update methods follow one sequence: permission check, input
 * validation, load by id, assign, save, then an audit entry. Each early exit returns a false flag
 * with a message instead of throwing.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using RentApartment.Core.Constants;
using RentApartment.Core.Entities;
using RentApartment.Core.Enums;
using RentApartment.Core.Options;
using RentApartment.Core.Security;

namespace RentApartment.Data.Services;

/// <summary>
/// Holds the apartment profile and utility rates; writes need the ManageSettings permission and are
/// recorded in the audit log only after a successful save.
/// </summary>
public sealed class PropertyService : IPropertyService
{
    private readonly RentApartmentDbContext _db;
    private readonly PropertySeedOptions _seedOptions;
    private readonly IAuditLogService _auditLog;
    private readonly IAuthorizationChecker _auth;

    public PropertyService(
        RentApartmentDbContext db,
        IOptions<PropertySeedOptions> seedOptions,
        IAuditLogService auditLog,
        IAuthorizationChecker auth)
    {
        _db = db;
        _seedOptions = seedOptions.Value;
        _auditLog = auditLog;
        _auth = auth;
    }

    /// <summary>
    /// Read-only lookup that returns the lowest-Id active row, or null when no rows exist or every
    /// row is inactive. The returned entity is untracked, so changes made to it are not saved by
    /// this context.
    /// </summary>
    public async Task<Property?> GetDefaultAsync(CancellationToken cancellationToken = default)
    {
        return await _db.Properties
            .AsNoTracking()
            .Where(p => p.IsActive)
            .OrderBy(p => p.Id)
            .FirstOrDefaultAsync(cancellationToken);
    }

    /// <summary>
    /// Unlike GetDefaultAsync, this does not filter on IsActive, so an existing inactive row is
    /// returned rather than a new one being seeded. The result is tracked by the context.
    /// </summary>
    public async Task<Property> EnsureDefaultAsync(CancellationToken cancellationToken = default)
    {
        var existing = await _db.Properties
            .OrderBy(p => p.Id)
            .FirstOrDefaultAsync(cancellationToken);

        if (existing is not null)
        {
            return existing;
        }

        // Seed values come from configuration read once in the constructor; the rates and other
        // profile fields keep whatever defaults the entity defines.
        var property = new Property
        {
            Name = _seedOptions.Name,
            Address = _seedOptions.Address,
            Phone = _seedOptions.Phone,
            IsActive = true
        };

        _db.Properties.Add(property);
        await _db.SaveChangesAsync(cancellationToken);
        return property;
    }

    public async Task<(bool Success, string? Message)> UpdateUtilityRatesAsync(
        int propertyId,
        decimal waterUnitRate,
        decimal electricUnitRate,
        CancellationToken cancellationToken = default)
    {
        var (allowed, message) = await _auth.EnsurePermissionAsync(AppPermission.ManageSettings, cancellationToken);
        if (!allowed)
        {
            return (false, message);
        }

        // Zero is accepted and only negatives are rejected. This check runs after the permission
        // check, so a caller without permission sees only the permission message.
        if (waterUnitRate < 0 || electricUnitRate < 0)
        {
            return (false, "อัตราค่าน้ำ/ไฟต้องไม่ติดลบ");
        }

        var property = await _db.Properties.FirstOrDefaultAsync(p => p.Id == propertyId, cancellationToken);
        if (property is null)
        {
            return (false, "ไม่พบข้อมูลอพาร์ต");
        }

        property.WaterUnitRate = waterUnitRate;
        property.ElectricUnitRate = electricUnitRate;
        // The audit entry is written only after the save succeeds. It is passed
        // CancellationToken.None so that a cancellation arriving after the save cannot skip
        // logging a change that is already stored.
        await _db.SaveChangesAsync(cancellationToken);
        await _auditLog.LogOperationAsync(
            AuditActions.PropertyUtilityRatesUpdate,
            $"แก้ไขอัตราน้ำ/ไฟ (น้ำ {waterUnitRate:N2}, ไฟ {electricUnitRate:N2})",
            "Property",
            propertyId.ToString(),
            CancellationToken.None);
        return (true, null);
    }

    public async Task<(bool Success, string? Message)> UpdateProfileAsync(
        int propertyId,
        string name,
        string? address,
        string? phone,
        string? taxId,
        string? email,
        string? billFooterNote,
        CancellationToken cancellationToken = default)
    {
        var (allowed, message) = await _auth.EnsurePermissionAsync(AppPermission.ManageSettings, cancellationToken);
        if (!allowed)
        {
            return (false, message);
        }

        if (string.IsNullOrWhiteSpace(name))
        {
            return (false, "กรุณาระบุชื่ออพาร์ต/บริษัท");
        }

        var property = await _db.Properties.FirstOrDefaultAsync(p => p.Id == propertyId, cancellationToken);
        if (property is null)
        {
            return (false, "ไม่พบข้อมูลอพาร์ต");
        }

        property.Name = name.Trim();
        // Blank or whitespace-only optional fields are stored as null, while other values are
        // trimmed. For example, an address of "  " becomes null and " 12 Main " becomes "12 Main".
        property.Address = string.IsNullOrWhiteSpace(address) ? null : address.Trim();
        property.Phone = string.IsNullOrWhiteSpace(phone) ? null : phone.Trim();
        property.TaxId = string.IsNullOrWhiteSpace(taxId) ? null : taxId.Trim();
        property.Email = string.IsNullOrWhiteSpace(email) ? null : email.Trim();
        property.BillFooterNote = string.IsNullOrWhiteSpace(billFooterNote) ? null : billFooterNote.Trim();

        await _db.SaveChangesAsync(cancellationToken);
        await _auditLog.LogOperationAsync(
            AuditActions.PropertyProfileUpdate,
            $"แก้ไขข้อมูลอพาร์ต: {property.Name}",
            "Property",
            propertyId.ToString(),
            CancellationToken.None);
        return (true, null);
    }
}
