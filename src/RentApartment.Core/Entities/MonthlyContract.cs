/*
 * Monthly lease of one room. It holds the rent, an optional deposit and the fixed monthly fees,
 * and MonthlyBills gathers the bills raised against it. TenantName is always required, so the
 * tenant is named even when GuestId is null.
 */
using RentApartment.Core.Enums;

namespace RentApartment.Core.Entities;

public sealed class MonthlyContract : EntityBase
{
    public int RoomId { get; set; }
    public Room? Room { get; set; }

    /// <summary>FK ไป Guest ถ้าเลือกเป็นบุคคลธรรมดาหรือนิติบุคคล — null = กรอก TenantName เอง</summary>
    public int? GuestId { get; set; }
    public Guest? Guest { get; set; }

    /// <summary>ชื่อผู้เช่า (FullName/CompanyName copy ไว้)</summary>
    public required string TenantName { get; set; }
    public string? TenantPhone { get; set; }

    public DateOnly StartDate { get; set; }
    /// <summary>
    /// EndDate may be null, while StartDate always has a value.
    /// </summary>
    public DateOnly? EndDate { get; set; }
    public decimal MonthlyRent { get; set; }
    public decimal? Deposit { get; set; }

    /// <summary>ค่าส่วนกลาง (ประจำเดือน) — 0 เมื่อไม่คิด</summary>
    public decimal CommonAreaFee { get; set; }

    /// <summary>ค่าที่จอดรถ (ประจำเดือน)</summary>
    public decimal ParkingFee { get; set; }

    /// <summary>ค่าขยะ (ประจำเดือน)</summary>
    public decimal GarbageFee { get; set; }

    /// <summary>ค่าอื่น (ประจำเดือน) เช่น ค่าถ้วยชาม/ค่าซักผ้า</summary>
    public decimal OtherMonthlyFee { get; set; }

    /// <summary>คำอธิบายค่าอื่น (ประจำเดือน)</summary>
    public string? OtherMonthlyFeeDescription { get; set; }

    /// <summary>
    /// A new contract starts as Active unless another status is assigned.
    /// </summary>
    public ContractStatus Status { get; set; } = ContractStatus.Active;
    public string? Notes { get; set; }

    /// <summary>
    /// Starts as an empty list, so bills can be added to a new contract without a null check.
    /// </summary>
    public ICollection<MonthlyBill> MonthlyBills { get; set; } = new List<MonthlyBill>();
}
