/*
 * Holds one month's computed bill figures as init-only values: the fixed monthly charges, the
 * water and electric amounts, and the meter readings, units and rates behind them, plus summary
 * and status text.
 */
namespace RentApartment.Core.Models;

/// <summary>
/// ยอดค่าน้ำ-ไฟที่คำนวณแล้ว พร้อมข้อความสรุปสำหรับบิล
/// </summary>
public sealed class BillDraft
{
    public decimal RentAmount { get; init; }
    public decimal CommonAreaAmount { get; init; }
    public decimal ParkingAmount { get; init; }
    public decimal GarbageAmount { get; init; }
    public decimal OtherMonthlyAmount { get; init; }
    public string? OtherMonthlyDescription { get; init; }
    public decimal WaterAmount { get; init; }
    public decimal ElectricAmount { get; init; }
    public bool HasMeterReading { get; init; }
    public decimal? WaterPreviousReading { get; init; }
    public decimal? WaterCurrentReading { get; init; }
    public decimal? ElectricPreviousReading { get; init; }
    public decimal? ElectricCurrentReading { get; init; }
    public decimal? WaterUnits { get; init; }
    public decimal? ElectricUnits { get; init; }
    /// <summary>
    /// Rates are non-nullable and are zero when not set, unlike the nullable readings and units
    /// above.
    /// </summary>
    public decimal WaterUnitRate { get; init; }
    public decimal ElectricUnitRate { get; init; }
    public string? MeterSummary { get; init; }
    public string? MeterStatusMessage { get; init; }
}
