/*
 * Per-room meter sync outcome, carrying an optional error text and reading id.
 */
namespace RentApartment.Core.Models;

public sealed class MeterSyncResult
{
    public int RoomId { get; set; }
    public bool Success { get; set; }
    public string? Error { get; set; }
    public int? MeterReadingId { get; set; }
}
