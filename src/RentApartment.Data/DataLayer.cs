namespace RentApartment.Data;

/// <summary>
/// Names shared by the data layer.
/// </summary>
public static class DataLayer
{
    /// <summary>ชื่อ connection string ของฐานข้อมูล</summary>
    public const string ConnectionStringName = "RentApartmentDb";
}
