/*
 * Monthly water and electric reading for one room, keyed by year and month. Each meter stores both
 * its previous and current figure.
 */
namespace RentApartment.Core.Entities;

public sealed class MeterReading : EntityBase
{
    public int RoomId { get; set; }
    public Room? Room { get; set; }

    public int ReadingYear { get; set; }
    public int ReadingMonth { get; set; }

    public decimal WaterPreviousReading { get; set; }
    public decimal WaterCurrentReading { get; set; }

    public decimal ElectricPreviousReading { get; set; }
    public decimal ElectricCurrentReading { get; set; }

    public string? Notes { get; set; }
}
