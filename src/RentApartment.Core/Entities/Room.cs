/*
 * Rentable room in a property. RentalMode starts as Both, and separate optional daily and monthly
 * rates cover each way of renting.
 */
using RentApartment.Core.Enums;

namespace RentApartment.Core.Entities;

public sealed class Room : EntityBase
{
    public int PropertyId { get; set; }
    public Property? Property { get; set; }

    /// <summary>เลขห้อง เช่น "101"</summary>
    public required string RoomNumber { get; set; }

    public string? Building { get; set; }

    public int? Floor { get; set; }

    public RoomStatus Status { get; set; }

    public RentalMode RentalMode { get; set; } = RentalMode.Both;

    /// <summary>
    /// Null means no daily rate is set.
    /// </summary>
    public decimal? DailyRate { get; set; }

    public decimal? MonthlyRate { get; set; }

    public string? Notes { get; set; }
}
