/*
 * Keeps a single system settings row that controls bill printing options and audit log retention.
 * Reads go through EnsureDefaultAsync, which returns the lowest-Id row or inserts a default one.
 * As a result, GetAsync and GetBillPrintSettingsAsync can write to the database on first use.
 * UpdateAsync checks the ManageSystemSettings permission, validates retention, then updates or
 * creates the row and audits the change after saving.
 */
using Microsoft.EntityFrameworkCore;
using RentApartment.Core.Constants;
using RentApartment.Core.Entities;
using RentApartment.Core.Enums;
using RentApartment.Core.Models;
using RentApartment.Core.Security;

namespace RentApartment.Data.Services;

public sealed class SystemSettingsService : ISystemSettingsService
{
    private readonly RentApartmentDbContext _db;
    private readonly IAuditLogService _auditLog;
    private readonly IAuthorizationChecker _auth;

    public SystemSettingsService(
        RentApartmentDbContext db,
        IAuditLogService auditLog,
        IAuthorizationChecker auth)
    {
        _db = db;
        _auditLog = auditLog;
        _auth = auth;
    }

    public async Task<SystemSettings> GetAsync(CancellationToken cancellationToken = default)
    {
        return await EnsureDefaultAsync(cancellationToken);
    }

    /// <summary>
    /// The returned row is tracked, whether it was loaded or newly inserted with default values, so
    /// later changes made through this context and saved will persist.
    /// </summary>
    public async Task<SystemSettings> EnsureDefaultAsync(CancellationToken cancellationToken = default)
    {
        var existing = await _db.SystemSettings
            .OrderBy(s => s.Id)
            .FirstOrDefaultAsync(cancellationToken);

        if (existing is not null)
        {
            return existing;
        }

        var settings = new SystemSettings();
        _db.SystemSettings.Add(settings);
        await _db.SaveChangesAsync(cancellationToken);
        return settings;
    }

    /// <summary>
    /// BillPrintSettings is derived from the full settings row each call, so it reflects the
    /// current stored values.
    /// </summary>
    public async Task<BillPrintSettings> GetBillPrintSettingsAsync(CancellationToken cancellationToken = default)
    {
        var settings = await GetAsync(cancellationToken);
        return BillPrintSettings.From(settings);
    }

    public async Task<(bool Success, string? Message)> UpdateAsync(
        bool showPrintTimeOnDailyBill,
        bool showPrintTimeOnMonthlyBill,
        bool showIndividualCustomerTaxIdOnBill,
        bool showCompanyCustomerTaxIdOnBill,
        int auditLogRetentionDays,
        CancellationToken cancellationToken = default)
    {
        var (allowed, message) = await _auth.EnsurePermissionAsync(AppPermission.ManageSystemSettings, cancellationToken);
        if (!allowed)
        {
            return (false, message);
        }

        // Retention must fall between 1 and 3650 days inclusive. A value of 0 or 3651 is rejected
        // before the database is touched.
        if (auditLogRetentionDays < 1 || auditLogRetentionDays > 3650)
        {
            return (false, "ระยะเก็บ log ต้องอยู่ระหว่าง 1–3650 วัน");
        }

        var settings = await _db.SystemSettings
            .OrderBy(s => s.Id)
            .FirstOrDefaultAsync(cancellationToken) ?? new SystemSettings();

        // An Id of 0 is taken to mean the object came from the fallback above rather than a load,
        // so it must be added to the context. A loaded row is already tracked and only needs its
        // properties set.
        if (settings.Id == 0)
        {
            _db.SystemSettings.Add(settings);
        }

        settings.ShowPrintTimeOnDailyBill = showPrintTimeOnDailyBill;
        settings.ShowPrintTimeOnMonthlyBill = showPrintTimeOnMonthlyBill;
        settings.ShowIndividualCustomerTaxIdOnBill = showIndividualCustomerTaxIdOnBill;
        settings.ShowCompanyCustomerTaxIdOnBill = showCompanyCustomerTaxIdOnBill;
        settings.AuditLogRetentionDays = auditLogRetentionDays;
        await _db.SaveChangesAsync(cancellationToken);
        // The audit entry is logged with settings.Id after the save, so a newly inserted row's
        // generated key is recorded. CancellationToken.None keeps the entry from being skipped
        // once the change is stored.
        await _auditLog.LogOperationAsync(
            AuditActions.SystemSettingsUpdate,
            "แก้ไขตั้งค่าระบบ (บิล/log)",
            "SystemSettings",
            settings.Id.ToString(),
            CancellationToken.None);
        return (true, null);
    }
}
