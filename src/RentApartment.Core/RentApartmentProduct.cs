/*
 * Product name, Thai display title and version. Being const, these values are copied into any
 * assembly that references them at compile time.
 */
namespace RentApartment.Core;

/// <summary>ชื่อและเวอร์ชันของผลิตภัณฑ์</summary>
public static class RentApartmentProduct
{
    public const string Name = "RentApartment";
    public const string DisplayName = "ระบบจัดการอพาร์ต (รายวัน + รายเดือน)";
    public const string Version = "0.1.0";
}
