using RentApartment.Core.Enums;

namespace RentApartment.Core.Entities;

/// <summary>
/// บิลรายเดือน — 1 บิลต่อ 1 สัญญา ต่อ 1 งวดปี-เดือน
/// </summary>
public sealed class MonthlyBill : EntityBase
{
    /// <summary>
    /// Required link to the contract; the room and tenant are reached through it.
    /// </summary>
    public int MonthlyContractId { get; set; }
    public MonthlyContract? MonthlyContract { get; set; }
    public int BillingYear { get; set; }
    public int BillingMonth { get; set; }
    public decimal RentAmount { get; set; }

    /// <summary>ค่าส่วนกลาง (อาจเป็น 0 ถ้าว่าง)</summary>
    public decimal CommonAreaAmount { get; set; }

    /// <summary>ค่าที่จอดรถประจำเดือน (อาจเป็น 0 ถ้าว่าง)</summary>
    public decimal ParkingAmount { get; set; }

    /// <summary>ค่าขยะ (อาจเป็น 0 ถ้าว่าง)</summary>
    public decimal GarbageAmount { get; set; }

    /// <summary>ค่าอื่น (ประจำเดือน)</summary>
    public decimal OtherMonthlyAmount { get; set; }

    /// <summary>คำอธิบายค่าอื่น (ประจำเดือน)</summary>
    public string? OtherMonthlyDescription { get; set; }
    /// <summary>
    /// Example total: rent 3000, common area 200, water 150, electric 400, all others 0, gives
    /// TotalAmount 3750.
    /// </summary>
    public decimal WaterAmount { get; set; }
    public decimal ElectricAmount { get; set; }

    /// <summary>ค่าอื่น — null หรือ <= 0 หมายถึงไม่มี</summary>
    public decimal? OtherAmount { get; set; }

    public string? OtherDescription { get; set; }

    /// <summary>ยอดรวม = ค่าเช่า + ส่วนกลาง + ที่จอดรถ + ขยะ + ค่าอื่น(ประจำเดือน) + น้ำ + ไฟ + ค่าอื่น</summary>
    public decimal TotalAmount { get; set; }

    /// <summary>
    /// New bills start Pending; nothing here ties PaidAt to Status.
    /// </summary>
    public BillStatus Status { get; set; } = BillStatus.Pending;
    public DateTime? PaidAt { get; set; }
    public string? Notes { get; set; }
}
