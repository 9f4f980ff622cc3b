/*
 * Decides whether the application runs licensed, in trial or expired, from one settings row in the
 * database and the current machine's ID. Keys are checked by the injected verifier against that
 * machine ID, and SignedV2 keys must also carry the product ID "RentApartment" to be activated or
 * to count as licensed in the status. Trial state is an encoded trial-start value that
 * LegacyLicenseCrypto builds and reads with the configured secret and trial length. Each public
 * method opens its own short-lived database context, and the private helpers pick the row with the
 * lowest Id, untracked for reads or tracked (and created if absent) for writes.
 */
using CydaRio.Core.Signed;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using RentApartment.Core.Entities;
using RentApartment.Core.Licensing;
using RentApartment.Core.Options;

namespace RentApartment.Data.Services;

public sealed class LicenseService : ILicenseService
{
    /// <summary>
    /// A fresh context is created inside each call, so the service keeps no database state between
    /// calls.
    /// </summary>
    private readonly IDbContextFactory<RentApartmentDbContext> _dbFactory;
    private readonly IMachineIdProvider _machineIdProvider;
    private readonly RentApartmentLicenseVerifier _verifier;
    /// <summary>
    /// Supplies AppSecret, which keys the trial value, and TrialDays, the trial length passed to
    /// the remaining-days check.
    /// </summary>
    private readonly LicenseOptions _options;

    public LicenseService(
        IDbContextFactory<RentApartmentDbContext> dbFactory,
        IMachineIdProvider machineIdProvider,
        RentApartmentLicenseVerifier verifier,
        IOptions<LicenseOptions> options)
    {
        _dbFactory = dbFactory;
        _machineIdProvider = machineIdProvider;
        _verifier = verifier;
        // The options value is captured once here and reused for the lifetime of this instance.
        _options = options.Value;
    }

    /// <summary>
    /// Checks in order: a stored key that verifies, then a running trial, otherwise Expired.
    /// Because it uses the tracked helper, a status call can insert the settings row and can also
    /// record the trial start if none exists yet.
    /// </summary>
    public async Task<LicenseStatusInfo> GetStatusAsync(CancellationToken cancellationToken = default)
    {
        await using var db = await _dbFactory.CreateDbContextAsync(cancellationToken);
        var settings = await GetOrCreateSettingsTrackedAsync(db, cancellationToken);
        var machineId = await _machineIdProvider.GetMachineIdAsync(cancellationToken);

        if (!string.IsNullOrWhiteSpace(settings.LicenseKey))
        {
            var verification = _verifier.Verify(settings.LicenseKey, machineId);
            if (verification.IsValid &&
                (verification.Kind != LicenseKind.SignedV2 ||
                 string.Equals(verification.ProductId, "RentApartment", StringComparison.Ordinal)))
            {
                // A valid key short-circuits, so the trial value is neither created nor read for
                // licensed machines.
                return BuildLicensedStatus(verification);
            }
        }

        if (string.IsNullOrWhiteSpace(settings.TrialStartStored))
        {
            // The trial start is saved immediately, so later calls read this same value instead of
            // building a new one.
            settings.TrialStartStored = LegacyLicenseCrypto.BuildTrialStoredValue(machineId, _options.AppSecret);
            await db.SaveChangesAsync(cancellationToken);
        }

        // An unreadable or mismatched stored value makes TryGet fail and falls through to Expired,
        // the same as an expired trial.
        if (LegacyLicenseCrypto.TryGetTrialDaysRemaining(
                settings.TrialStartStored,
                machineId,
                _options.AppSecret,
                _options.TrialDays,
                out var daysLeft) &&
            daysLeft > 0)
        {
            return new LicenseStatusInfo { Status = LicenseStatus.Trial, DaysLeft = daysLeft };
        }

        // DaysLeft of zero or less, as well as a failed read, ends here.
        return new LicenseStatusInfo { Status = LicenseStatus.Expired, DaysLeft = 0 };
    }

    public Task<string> GetMachineIdAsync(CancellationToken cancellationToken = default)
        => _machineIdProvider.GetMachineIdAsync(cancellationToken);

    /// <summary>
    /// Returns true only when a stored key verifies for this machine; with no settings row the
    /// empty fallback gives false and nothing is written.
    /// </summary>
    public async Task<bool> IsLicensedAsync(CancellationToken cancellationToken = default)
    {
        await using var db = await _dbFactory.CreateDbContextAsync(cancellationToken);
        var settings = await GetSettingsAsync(db, cancellationToken);
        if (string.IsNullOrWhiteSpace(settings.LicenseKey))
            return false;

        var machineId = await _machineIdProvider.GetMachineIdAsync(cancellationToken);
        var verification = _verifier.Verify(settings.LicenseKey, machineId);
        return verification.IsValid;
    }

    /// <summary>
    /// Validates the key fully before any database access, so a rejected key leaves the stored
    /// settings untouched; on success the new key replaces any earlier one.
    /// </summary>
    public async Task<(bool Success, string? Message)> ActivateKeyAsync(string licenseKey, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(licenseKey))
            return (false, "กรุณากรอก License Key");

        var machineId = await _machineIdProvider.GetMachineIdAsync(cancellationToken);
        var verification = _verifier.Verify(licenseKey, machineId);

        if (!verification.IsValid)
            return (false, TranslateError(verification.Message));

        if (verification.Kind == LicenseKind.SignedV2 &&
            !string.Equals(verification.ProductId, "RentApartment", StringComparison.Ordinal))
        {
            return (false, "License Key ไม่ใช่ของ RentApartment");
        }

        // Trims surrounding spaces, then for example a legacy key " ab12-cd34 " is stored as
        // "AB12-CD34", while a SignedV2 key keeps its case.
        var storedKey = NormalizeStoredKey(licenseKey.Trim(), verification.Kind);

        await using var db = await _dbFactory.CreateDbContextAsync(cancellationToken);
        var settings = await GetOrCreateSettingsTrackedAsync(db, cancellationToken);
        settings.LicenseKey = storedKey;
        await db.SaveChangesAsync(cancellationToken);

        return (true, null);
    }

    /// <summary>
    /// IsLicensedAsync runs first on its own context; only an unlicensed machine goes on to open
    /// the tracked context below.
    /// </summary>
    public async Task<(bool Success, string? Message)> StartTrialAsync(CancellationToken cancellationToken = default)
    {
        if (await IsLicensedAsync(cancellationToken))
            return (false, "ลงทะเบียนแล้ว — ไม่ต้องเริ่ม trial");

        await using var db = await _dbFactory.CreateDbContextAsync(cancellationToken);
        var settings = await GetOrCreateSettingsTrackedAsync(db, cancellationToken);

        // A trial can be started once; this method never clears or resets the stored value.
        if (!string.IsNullOrWhiteSpace(settings.TrialStartStored))
            return (false, "เริ่มทดลองใช้งานไปแล้ว");

        var machineId = await _machineIdProvider.GetMachineIdAsync(cancellationToken);
        settings.TrialStartStored = LegacyLicenseCrypto.BuildTrialStoredValue(machineId, _options.AppSecret);

        await db.SaveChangesAsync(cancellationToken);
        return (true, null);
    }

    /// <summary>
    /// Uses the untracked read, so with no settings row it reports false without creating one.
    /// </summary>
    public async Task<bool> IsTrialStartedAsync(CancellationToken cancellationToken = default)
    {
        await using var db = await _dbFactory.CreateDbContextAsync(cancellationToken);
        var settings = await GetSettingsAsync(db, cancellationToken);
        return !string.IsNullOrWhiteSpace(settings.TrialStartStored);
    }

    /// <summary>
    /// Licensed status always reports DaysLeft 0; the kind becomes the label "Legacy" or "KLV2", or
    /// null for any other kind.
    /// </summary>
    private static LicenseStatusInfo BuildLicensedStatus(LicenseVerificationResult verification) =>
        new()
        {
            Status = LicenseStatus.Licensed,
            DaysLeft = 0,
            LicenseKind = verification.Kind switch
            {
                LicenseKind.Legacy => "Legacy",
                LicenseKind.SignedV2 => "KLV2",
                _ => null
            },
            LicenseType = verification.LicenseType,
            ExpiryDate = verification.ExpiryDate
        };

    private static string NormalizeStoredKey(string licenseKey, LicenseKind kind) =>
        kind == LicenseKind.SignedV2 ? licenseKey : licenseKey.ToUpperInvariant();

    /// <summary>
    /// Maps known verifier messages to localized text. A null message is matched first, so the
    /// later comparisons never see null. An expiry message has its "License expired on " prefix
    /// removed and the remainder placed in parentheses; any unrecognized message is passed through
    /// unchanged.
    /// </summary>
    private static string TranslateError(string message) => message switch
    {
        null => "License Key ไม่ถูกต้องสำหรับเครื่องนี้",
        var _ when message == "Signed v2 verification is not configured on this server."
            => "ระบบยังไม่ได้ตั้งค่า public key สำหรับ KLV2 — ติดต่อผู้ดูแล",
        var _ when message == "Invalid legacy key for the given Machine ID." => "License Key ไม่ถูกต้องสำหรับเครื่องนี้",
        var _ when message == "Signature verification failed." => "ลายเซ็น License ไม่ถูกต้อง",
        var _ when message == "Machine ID does not match this key." => "License Key ไม่ตรงกับ Machine ID ของเครื่องนี้",
        var _ when message.StartsWith("License expired on", StringComparison.Ordinal)
            => $"License หมดอายุแล้ว ({message.Replace("License expired on ", string.Empty)})",
        _ => message
    };

    /// <summary>
    /// Returns an unsaved empty SystemSettings when the table has no rows, so read-only callers see
    /// blank key and trial values.
    /// </summary>
    private static async Task<SystemSettings> GetSettingsAsync(RentApartmentDbContext db, CancellationToken cancellationToken)
    {
        return await db.SystemSettings
            .AsNoTracking()
            .OrderBy(s => s.Id)
            .FirstOrDefaultAsync(cancellationToken) ?? new SystemSettings();
    }

    /// <summary>
    /// The returned entity is tracked by the caller's context, so property changes are persisted by
    /// that context's next SaveChangesAsync.
    /// </summary>
    private static async Task<SystemSettings> GetOrCreateSettingsTrackedAsync(
        RentApartmentDbContext db,
        CancellationToken cancellationToken)
    {
        var settings = await db.SystemSettings
            .OrderBy(s => s.Id)
            .FirstOrDefaultAsync(cancellationToken);

        if (settings is not null)
            return settings;

        settings = new SystemSettings();
        db.SystemSettings.Add(settings);
        // The new row is saved at once, so it exists even if the caller later returns without
        // saving.
        await db.SaveChangesAsync(cancellationToken);
        return settings;
    }
}
