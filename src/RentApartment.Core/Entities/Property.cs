/*
 * Apartment profile shared by its rooms. It holds the name and contact details printed on bills,
 * the unit rates for water and electric charges, and an active flag that starts true.
 */
namespace RentApartment.Core.Entities;

/// <summary>
/// อพาร์ต/หอพักเดียว — เก็บชื่อองค์กร อัตราน้ำ/ไฟ และข้อมูลที่ใช้พิมพ์บิล
/// </summary>
public sealed class Property : EntityBase
{
    public required string Name { get; set; }
    public string? Address { get; set; }
    public string? Phone { get; set; }
    public string? TaxId { get; set; }
    public string? Email { get; set; }
    public string? BillFooterNote { get; set; }

    public decimal WaterUnitRate { get; set; }

    public decimal ElectricUnitRate { get; set; }

    public bool IsActive { get; set; } = true;

    public ICollection<Room> Rooms { get; set; } = new List<Room>();
}
