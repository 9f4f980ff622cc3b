/*
 * Manages monthly bills for rental contracts on an EF Core context: it lists and loads bills,
 * builds a pre-filled draft from a contract, its property's unit rates and the room's meter
 * reading, and creates, edits, pays, cancels and deletes bills. Every write first asks the
 * authorization checker, then checks the bill's status or contents, and saves. Only after a
 * successful save does it write an audit entry. ValidateBillAsync is shared by create and edit,
 * and CopyBillFields is where caller-supplied values are moved onto a tracked row. A cancelled
 * bill keeps its row and can be revived by CreateAsync for the same contract and month.
 */
using Microsoft.EntityFrameworkCore;
using RentApartment.Core.Constants;
using RentApartment.Core.Entities;
using RentApartment.Core.Enums;
using RentApartment.Core.Models;
using RentApartment.Core.Rules;
using RentApartment.Core.Security;

namespace RentApartment.Data.Services;

public sealed class MonthlyBillService : IMonthlyBillService
{
    /// <summary>
    /// Scoped context shared by all methods; reads use AsNoTracking, while writes load tracked rows
    /// so SaveChangesAsync picks up the edits.
    /// </summary>
    private readonly RentApartmentDbContext _db;
    private readonly IAuditLogService _auditLog;
    /// <summary>
    /// Gate for every write: create, edit and pay use the general write check, while cancel and
    /// delete use the stronger permission check.
    /// </summary>
    private readonly IAuthorizationChecker _auth;

    public MonthlyBillService(RentApartmentDbContext db, IAuditLogService auditLog, IAuthorizationChecker auth)
    {
        _db = db;
        _auditLog = auditLog;
        _auth = auth;
    }

    /// <summary>
    /// A null filter, or a filter with every field null, returns every bill. Each non-null field
    /// adds one more Where, so the conditions are combined with AND.
    /// </summary>
    public async Task<IReadOnlyList<MonthlyBill>> GetAllAsync(BillListFilter? filter = null, CancellationToken cancellationToken = default)
    {
        var query = _db.MonthlyBills
            .AsNoTracking()
            .Include(b => b.MonthlyContract)
            .ThenInclude(c => c.Room)
            .AsQueryable();

        if (filter?.BillingYear is { } year)
        {
            query = query.Where(b => b.BillingYear == year);
        }

        if (filter?.BillingMonth is { } month)
        {
            query = query.Where(b => b.BillingMonth == month);
        }

        if (filter?.Status is { } status)
        {
            query = query.Where(b => b.Status == status);
        }

        // Newest period first, then by room within a period; e.g. bills for 2024/03 come before
        // 2024/02, and within 2024/03 the room numbers are in ascending order.
        return await query
            .OrderByDescending(b => b.BillingYear)
            .ThenByDescending(b => b.BillingMonth)
            .ThenBy(b => b.MonthlyContract.Room.RoomNumber)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Contract is included twice because each ThenInclude branch needs its own Include; this loads
    /// both the room and the guest of the bill's contract. Returns null when no bill has the id.
    /// </summary>
    public async Task<MonthlyBill?> GetByIdAsync(int id, CancellationToken cancellationToken = default)
    {
        return await _db.MonthlyBills
            .AsNoTracking()
            .Include(b => b.MonthlyContract)
            .ThenInclude(c => c.Room)
            .Include(b => b.MonthlyContract)
            .ThenInclude(c => c.Guest)
            .FirstOrDefaultAsync(b => b.Id == id, cancellationToken);
    }

    public async Task<IReadOnlyList<MonthlyContract>> GetBillableContractsAsync(CancellationToken cancellationToken = default)
    {
        // Only Active contracts are offered for billing, which matches the status check in
        // ValidateBillAsync.
        return await _db.MonthlyContracts
            .AsNoTracking()
            .Include(c => c.Room)
            .Where(c => c.Status == ContractStatus.Active)
            .OrderBy(c => c.Room.RoomNumber)
            .ThenBy(c => c.TenantName)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Returns null for an invalid year and month or an unknown contract. Otherwise it always
    /// returns a draft, even without a meter reading, with fixed fees from the contract and meter
    /// charges that fall back to zero.
    /// </summary>
    public async Task<BillDraft?> GetBillDraftAsync(int contractId, int year, int month, CancellationToken cancellationToken = default)
    {
        if (!MonthlyBillRules.IsValidBillingMonth(year, month))
        {
            return null;
        }

        var contract = await _db.MonthlyContracts
            .AsNoTracking()
            .Include(c => c.Room)
            .FirstOrDefaultAsync(c => c.Id == contractId, cancellationToken);

        if (contract is null)
        {
            return null;
        }

        // The property may be missing; the rates below then fall back to zero instead of failing.
        var property = await _db.Properties
            .AsNoTracking()
            .FirstOrDefaultAsync(p => p.Id == contract.Room.PropertyId, cancellationToken);

        // Looks up at most one reading for the room in exactly the requested year and month; a
        // reading from any other month is not used.
        var reading = await _db.MeterReadings
            .AsNoTracking()
            .FirstOrDefaultAsync(
                m => m.RoomId == contract.RoomId && m.ReadingYear == year && m.ReadingMonth == month,
                cancellationToken);

        // Defaults used when there is no reading or it is invalid: zero water and electric
        // charges, and null units, readings and summary.
        decimal waterAmount = 0;
        decimal electricAmount = 0;
        decimal? waterUnits = null;
        decimal? electricUnits = null;
        decimal? waterPrevious = null;
        decimal? waterCurrent = null;
        decimal? electricPrevious = null;
        decimal? electricCurrent = null;
        string? meterSummary = null;
        string? meterStatusMessage = null;

        var hasReading = reading is not null;
        var waterRate = property?.WaterUnitRate ?? 0;
        var electricRate = property?.ElectricUnitRate ?? 0;

        // MeterStatusMessage stays null only when a valid reading exists and both rates are above
        // zero.
        if (reading is null)
        {
            meterStatusMessage = "ยังไม่มีมิเตอร์งวดนี้ของห้องนี้ — บันทึกที่หน้ามิเตอร์ก่อน แล้วกดโหลดใหม่";
        }
        else
        {
            // Even when the readings fail validation, the raw values are still copied into the
            // draft so the page can show what was entered, but units and charges stay empty.
            var meterValid = MeterReadingRules.IsValidReadings(
                reading.WaterPreviousReading,
                reading.WaterCurrentReading,
                reading.ElectricPreviousReading,
                reading.ElectricCurrentReading);

            waterPrevious = reading.WaterPreviousReading;
            waterCurrent = reading.WaterCurrentReading;
            electricPrevious = reading.ElectricPreviousReading;
            electricCurrent = reading.ElectricCurrentReading;

            if (!meterValid)
            {
                meterStatusMessage = "เลขมิเตอร์ไม่ถูกต้อง (เดือนปัจจุบันต้องไม่น้อยกว่าเดือนก่อน) — แก้ที่หน้ามิเตอร์";
            }
            else
            {
                waterUnits = MeterReadingRules.CalculateUsage(reading.WaterPreviousReading, reading.WaterCurrentReading);
                electricUnits = MeterReadingRules.CalculateUsage(reading.ElectricPreviousReading, reading.ElectricCurrentReading);
                // Charges are computed even when a rate is zero; the rate checks below only add a
                // warning and do not block the draft.
                waterAmount = MeterReadingRules.CalculateCharge(waterUnits.Value, waterRate);
                electricAmount = MeterReadingRules.CalculateCharge(electricUnits.Value, electricRate);

                meterSummary =
                    $"น้ำ {reading.WaterPreviousReading:N0} → {reading.WaterCurrentReading:N0} = {waterUnits:N0} หน่วย · " +
                    $"ไฟ {reading.ElectricPreviousReading:N0} → {reading.ElectricCurrentReading:N0} = {electricUnits:N0} หน่วย";

                // Example: a water rate of 0 and an electric rate of 8 skip this branch and take
                // the next one, which picks the water message. Only when both rates are zero or
                // less does the combined message apply.
                if (waterRate <= 0 && electricRate <= 0)
                {
                    meterStatusMessage = "มีมิเตอร์แล้ว แต่อัตราน้ำ/ไฟยังเป็น 0 — ตั้งที่หน้ามิเตอร์ แล้วกดโหลดใหม่";
                }
                else if (waterRate <= 0 || electricRate <= 0)
                {
                    meterStatusMessage = waterRate <= 0
                        ? "อัตราค่าน้ำยังเป็น 0 — ตั้งที่หน้ามิเตอร์"
                        : "อัตราค่าไฟยังเป็น 0 — ตั้งที่หน้ามิเตอร์";
                }
            }
        }

        return new BillDraft
        {
            RentAmount = contract.MonthlyRent,
            CommonAreaAmount = contract.CommonAreaFee,
            ParkingAmount = contract.ParkingFee,
            GarbageAmount = contract.GarbageFee,
            OtherMonthlyAmount = contract.OtherMonthlyFee,
            OtherMonthlyDescription = contract.OtherMonthlyFeeDescription,
            WaterAmount = waterAmount,
            ElectricAmount = electricAmount,
            HasMeterReading = hasReading,
            WaterPreviousReading = waterPrevious,
            WaterCurrentReading = waterCurrent,
            ElectricPreviousReading = electricPrevious,
            ElectricCurrentReading = electricCurrent,
            WaterUnits = waterUnits,
            ElectricUnits = electricUnits,
            WaterUnitRate = waterRate,
            ElectricUnitRate = electricRate,
            MeterSummary = meterSummary,
            MeterStatusMessage = meterStatusMessage
        };
    }

    /// <summary>
    /// Checks run in a set order: permission, then validation, then the save. Status, PaidAt and
    /// TotalAmount sent by the caller are always overwritten, so a new bill starts as Pending with
    /// a total worked out on the server.
    /// </summary>
    public async Task<(bool Success, string? Message)> CreateAsync(MonthlyBill bill, CancellationToken cancellationToken = default)
    {
        var auth = await _auth.EnsureWriteAllowedAsync(cancellationToken);
        if (!auth.Ok)
        {
            return (false, auth.Message);
        }

        var validation = await ValidateBillAsync(bill, null, cancellationToken);
        if (!validation.Success)
        {
            return validation;
        }

        bill.Status = BillStatus.Pending;
        bill.PaidAt = null;
        bill.TotalAmount = MonthlyBillRules.CalculateTotal(bill);

        // Looks for a cancelled bill for the same contract and month. If one is found, it is
        // reused and set back to Pending instead of adding a second row for that period.
        var cancelledBill = await _db.MonthlyBills.FirstOrDefaultAsync(
            b => b.MonthlyContractId == bill.MonthlyContractId
                 && b.BillingYear == bill.BillingYear
                 && b.BillingMonth == bill.BillingMonth
                 && b.Status == BillStatus.Cancelled,
            cancellationToken);

        if (cancelledBill is not null)
        {
            // CopyBillFields does not copy Status, PaidAt or TotalAmount, so these are set here on
            // the revived row.
            CopyBillFields(cancelledBill, bill);
            cancelledBill.Status = BillStatus.Pending;
            cancelledBill.PaidAt = null;
            cancelledBill.TotalAmount = MonthlyBillRules.CalculateTotal(cancelledBill);
        }
        else
        {
            _db.MonthlyBills.Add(bill);
        }

        try
        {
            await _db.SaveChangesAsync(cancellationToken);

            // When a cancelled row was revived, the caller's bill object was never added, so its
            // Id is not the saved one; the revived row supplies the id for the audit entry.
            var billRef = cancelledBill ?? bill;
            // The log uses CancellationToken.None so that a cancel from the caller after the save
            // has committed does not skip the audit entry.
            await _auditLog.LogOperationAsync(
                AuditActions.BillCreate,
                $"ออกบิล #{billRef.Id} งวด {billRef.BillingMonth:00}/{billRef.BillingYear}",
                "MonthlyBill",
                billRef.Id.ToString(),
                CancellationToken.None);

            return (true, null);
        }
        catch (DbUpdateException ex) when (IsDuplicateBillException(ex))
        {
            return (false, "มีบิลเดือนนี้ของสัญญานี้อยู่แล้ว — ตรวจที่รายการบิลหรือเลือกงวดอื่น");
        }
    }

    /// <summary>
    /// Only Pending-style bills that pass CanEdit may change. Because CopyBillFields also copies
    /// the contract, year and month, an edit can move a bill to another period, and so the full
    /// validation runs again with the bill's own id excluded.
    /// </summary>
    public async Task<(bool Success, string? Message)> UpdateAsync(MonthlyBill bill, CancellationToken cancellationToken = default)
    {
        var auth = await _auth.EnsureWriteAllowedAsync(cancellationToken);
        if (!auth.Ok)
        {
            return (false, auth.Message);
        }

        var existing = await _db.MonthlyBills.FirstOrDefaultAsync(b => b.Id == bill.Id, cancellationToken);
        if (existing is null)
        {
            return (false, "ไม่พบบิล");
        }

        if (!MonthlyBillRules.CanEdit(existing.Status))
        {
            return (false, "แก้ไขได้เฉพาะบิลที่รอชำระ");
        }

        var validation = await ValidateBillAsync(bill, bill.Id, cancellationToken);
        if (!validation.Success)
        {
            return validation;
        }

        CopyBillFields(existing, bill);
        // The total is worked out again from the copied amounts; any total sent by the caller is
        // ignored.
        existing.TotalAmount = MonthlyBillRules.CalculateTotal(existing);
        try
        {
            await _db.SaveChangesAsync(cancellationToken);
        }
        catch (DbUpdateException ex) when (IsDuplicateBillException(ex))
        {
            // A cancelled bill still holds its row for that contract and month. The edit is put
            // back so the next save in this scope does not try it again.
            await _db.Entry(existing).ReloadAsync(cancellationToken);
            return (false, "มีบิลเดือนนี้ของสัญญานี้อยู่แล้ว — ตรวจที่รายการบิลหรือเลือกงวดอื่น");
        }

        await _auditLog.LogOperationAsync(
            AuditActions.BillUpdate,
            $"แก้ไขบิล #{existing.Id} งวด {existing.BillingMonth:00}/{existing.BillingYear}",
            "MonthlyBill",
            existing.Id.ToString(),
            CancellationToken.None);

        return (true, null);
    }

    /// <summary>
    /// Sets PaidAt in UTC. Bills that CanMarkPaid rejects, such as already paid or cancelled ones,
    /// are refused without any change.
    /// </summary>
    public async Task<(bool Success, string? Message)> MarkPaidAsync(int id, CancellationToken cancellationToken = default)
    {
        var auth = await _auth.EnsureWriteAllowedAsync(cancellationToken);
        if (!auth.Ok)
        {
            return (false, auth.Message);
        }

        var bill = await _db.MonthlyBills.FirstOrDefaultAsync(b => b.Id == id, cancellationToken);
        if (bill is null)
        {
            return (false, "ไม่พบบิล");
        }

        if (!MonthlyBillRules.CanMarkPaid(bill.Status))
        {
            return (false, "บิลนี้ไม่สามารถบันทึกชำระได้");
        }

        bill.Status = BillStatus.Paid;
        bill.PaidAt = DateTime.UtcNow;
        await _db.SaveChangesAsync(cancellationToken);

        await _auditLog.LogOperationAsync(
            AuditActions.BillMarkPaid,
            $"ชำระบิล #{bill.Id} งวด {bill.BillingMonth:00}/{bill.BillingYear}",
            "MonthlyBill",
            bill.Id.ToString(),
            CancellationToken.None);

        return (true, null);
    }

    public async Task<(bool Success, string? Message)> CancelAsync(int id, CancellationToken cancellationToken = default)
    {
        // Cancel and delete need the DeleteOrCancel permission, which is more than the general
        // write check used for create, edit and paying.
        var auth = await _auth.EnsurePermissionAsync(AppPermission.DeleteOrCancel, cancellationToken, true);
        if (!auth.Ok)
        {
            return (false, auth.Message);
        }

        var bill = await _db.MonthlyBills.FirstOrDefaultAsync(b => b.Id == id, cancellationToken);
        if (bill is null)
        {
            return (false, "ไม่พบบิล");
        }

        if (!MonthlyBillRules.CanCancel(bill.Status))
        {
            return (false, "ยกเลิกได้เฉพาะบิลที่รอชำระ");
        }

        // The row is kept with status Cancelled, so a later CreateAsync for the same contract and
        // month revives it and DeleteAsync can remove it.
        bill.Status = BillStatus.Cancelled;
        await _db.SaveChangesAsync(cancellationToken);

        await _auditLog.LogOperationAsync(
            AuditActions.BillCancel,
            $"ยกเลิกบิล #{bill.Id} งวด {bill.BillingMonth:00}/{bill.BillingYear}",
            "MonthlyBill",
            bill.Id.ToString(),
            CancellationToken.None);

        return (true, null);
    }

    /// <summary>
    /// Uses the same DeleteOrCancel permission as CancelAsync; only bills whose status passes
    /// CanDelete are removed.
    /// </summary>
    public async Task<(bool Success, string? Message)> DeleteAsync(int id, CancellationToken cancellationToken = default)
    {
        var auth = await _auth.EnsurePermissionAsync(AppPermission.DeleteOrCancel, cancellationToken, true);
        if (!auth.Ok)
        {
            return (false, auth.Message);
        }

        var bill = await _db.MonthlyBills.FirstOrDefaultAsync(b => b.Id == id, cancellationToken);
        if (bill is null)
        {
            return (false, "ไม่พบบิล");
        }

        if (!MonthlyBillRules.CanDelete(bill.Status))
        {
            // Gives a separate message for Paid bills and another for any other status that
            // CanDelete rejects, e.g. a Pending bill that has to be cancelled first.
            return bill.Status == BillStatus.Paid
                ? (false, "บิลที่ชำระแล้วลบไม่ได้")
                : (false, "ลบได้เฉพาะบิลที่ยกเลิกแล้ว");
        }

        _db.MonthlyBills.Remove(bill);
        await _db.SaveChangesAsync(cancellationToken);

        await _auditLog.LogOperationAsync(
            AuditActions.BillDelete,
            $"ลบบิล #{bill.Id} งวด {bill.BillingMonth:00}/{bill.BillingYear}",
            "MonthlyBill",
            bill.Id.ToString(),
            CancellationToken.None);

        return (true, null);
    }

    /// <summary>
    /// Copies only editable business fields; Id, Status, PaidAt and TotalAmount are left for the
    /// caller to set. Text fields are trimmed and blank ones become null, e.g. "  late fee "
    /// becomes "late fee" and "   " becomes null.
    /// </summary>
    private static void CopyBillFields(MonthlyBill target, MonthlyBill source)
    {
        target.MonthlyContractId = source.MonthlyContractId;
        target.BillingYear = source.BillingYear;
        target.BillingMonth = source.BillingMonth;
        target.RentAmount = source.RentAmount;
        target.CommonAreaAmount = source.CommonAreaAmount;
        target.ParkingAmount = source.ParkingAmount;
        target.GarbageAmount = source.GarbageAmount;
        target.OtherMonthlyAmount = source.OtherMonthlyAmount;
        target.OtherMonthlyDescription = string.IsNullOrWhiteSpace(source.OtherMonthlyDescription)
            ? null
            : source.OtherMonthlyDescription.Trim();
        target.WaterAmount = source.WaterAmount;
        target.ElectricAmount = source.ElectricAmount;
        target.OtherAmount = source.OtherAmount;
        target.OtherDescription = string.IsNullOrWhiteSpace(source.OtherDescription) ? null : source.OtherDescription.Trim();
        target.Notes = string.IsNullOrWhiteSpace(source.Notes) ? null : source.Notes.Trim();
    }

    /// <summary>
    /// Cheap checks on the bill itself run first; the two database queries run only after them. The
    /// first failure found is returned, and success returns (true, null).
    /// </summary>
    private async Task<(bool Success, string? Error)> ValidateBillAsync(MonthlyBill bill, int? excludeId, CancellationToken cancellationToken)
    {
        if (!MonthlyBillRules.IsValidBillingMonth(bill.BillingYear, bill.BillingMonth))
        {
            return (false, "เดือนบิลไม่ถูกต้อง");
        }

        if (!MonthlyBillRules.AreAmountsValid(bill))
        {
            return (false, "ยอดเงินต้องไม่ติดลบ");
        }

        if (bill.OtherMonthlyAmount > 0 && string.IsNullOrWhiteSpace(bill.OtherMonthlyDescription))
        {
            return (false, "กรุณาระบุรายละเอียดค่าอื่น ๆ จากสัญญา");
        }

        // OtherAmount is nullable; a null or zero amount needs no description.
        if (bill.OtherAmount is > 0 && string.IsNullOrWhiteSpace(bill.OtherDescription))
        {
            return (false, "กรุณาระบุรายละเอียดรายการเพิ่มเติม");
        }

        // The contract is re-read here rather than trusting the caller, so a contract that left
        // Active after the draft was made cannot be billed.
        var contract = await _db.MonthlyContracts
            .AsNoTracking()
            .FirstOrDefaultAsync(c => c.Id == bill.MonthlyContractId, cancellationToken);

        if (contract is null)
        {
            return (false, "ไม่พบสัญญา");
        }

        if (contract.Status != ContractStatus.Active)
        {
            return (false, "ออกบิลได้เฉพาะสัญญาที่กำลังเช่า");
        }

        if (!MonthlyBillRules.ContractCoversBillingPeriod(contract, bill.BillingYear, bill.BillingMonth))
        {
            return (false, "เดือนบิลไม่อยู่ในช่วงสัญญา");
        }

        // Cancelled bills are ignored here, so a cancelled row for the period does not block
        // creation, and CreateAsync then revives it. On edit, excludeId keeps the bill from
        // matching itself; create passes null so every bill counts.
        var duplicateExists = await _db.MonthlyBills.AnyAsync(
            b => b.MonthlyContractId == bill.MonthlyContractId
                 && b.BillingYear == bill.BillingYear
                 && b.BillingMonth == bill.BillingMonth
                 && b.Status != BillStatus.Cancelled
                 && (excludeId == null || b.Id != excludeId.Value),
            cancellationToken);

        if (duplicateExists)
        {
            return (false, "มีบิลเดือนนี้ของสัญญานี้อยู่แล้ว");
        }

        return (true, null);
    }

    /// <summary>
    /// Walks the whole InnerException chain, since the provider's error can be nested below the EF
    /// exception, and matches the index name without regard to case. An exception with no inner
    /// exception returns false.
    /// </summary>
    private static bool IsDuplicateBillException(DbUpdateException ex)
    {
        for (var inner = ex.InnerException; inner is not null; inner = inner.InnerException)
        {
            if (inner.Message.Contains(
                    "IX_MonthlyBills_MonthlyContractId_BillingYear_BillingMonth",
                    StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }
}
