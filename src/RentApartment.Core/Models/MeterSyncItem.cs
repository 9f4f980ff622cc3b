/*
 * Input for one room's meter sync, where the current readings are required and the previous
 * readings and notes may be null.
 */
namespace RentApartment.Core.Models;

public sealed class MeterSyncItem
{
    public int RoomId { get; set; }
    public decimal WaterCurrentReading { get; set; }
    public decimal ElectricCurrentReading { get; set; }
    public decimal? WaterPreviousReading { get; set; }
    public decimal? ElectricPreviousReading { get; set; }
    public string? Notes { get; set; }
}
