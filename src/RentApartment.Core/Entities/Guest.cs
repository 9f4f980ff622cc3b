/*
 * Customer record that covers both a private person and a company. GuestType decides which group
 * of fields applies, and the shared contact and address fields serve both kinds.
 */
using RentApartment.Core.Enums;

namespace RentApartment.Core.Entities;

public sealed class Guest : EntityBase
{
    public GuestType GuestType { get; set; }

    // บุคคลธรรมดา
    public string? FullName { get; set; }
    public string? NationalId { get; set; }

    // นิติบุคคล
    public string? CompanyName { get; set; }
    public string? TaxId { get; set; }
    public CompanyBranchType? CompanyBranchType { get; set; }
    public string? BranchCode { get; set; }
    public string? BranchName { get; set; }
    public string? ContactPersonName { get; set; }

    // ข้อมูลทั่วไป
    public string? Phone { get; set; }
    public string? Email { get; set; }
    public string? AddressLine { get; set; }
    public string? SubDistrict { get; set; }
    public string? District { get; set; }
    public string? Province { get; set; }
    public string? PostalCode { get; set; }
    public string? Notes { get; set; }

    /// <summary>
    /// Defaults to true, so a new guest is active unless this is cleared.
    /// </summary>
    public bool IsActive { get; set; } = true;

    /// <summary>
    /// Both collections start as empty lists, so code can add to or count them on a new guest
    /// without a null check.
    /// </summary>
    public ICollection<DailyBooking> DailyBookings { get; set; } = new List<DailyBooking>();

    public ICollection<MonthlyContract> MonthlyContracts { get; set; } = new List<MonthlyContract>();
}
