/*
 * Application flags for bill printing and audit retention, plus stored licence data. Every print
 * flag defaults to true except the individual-customer tax ID, which stays false. Audit logs are
 * kept 90 days by default.
 */
namespace RentApartment.Core.Entities;

/// <summary>
/// ตั้งค่าระบบ — แถวเดียว เก็บค่า Flag ที่แอปอ่านบ่อย
/// </summary>
public sealed class SystemSettings : EntityBase
{
    public bool ShowIndividualCustomerTaxIdOnBill { get; set; }

    public bool ShowPrintTimeOnDailyBill { get; set; } = true;

    public bool ShowPrintTimeOnMonthlyBill { get; set; } = true;

    public bool ShowCompanyCustomerTaxIdOnBill { get; set; } = true;

    /// <summary>จำนวนวันที่เก็บ AuditLog</summary>
    public int AuditLogRetentionDays { get; set; } = 90;

    /// <summary>License key ที่ลงทะเบียนแล้ว</summary>
    public string? LicenseKey { get; set; }

    /// <summary>วันเริ่มทดลองที่เก็บไว้</summary>
    public string? TrialStartStored { get; set; }
}
