/*
 * Immutable room availability record, where StatusLabel defaults to empty rather than null.
 */
namespace RentApartment.Core.Models;

public sealed class RoomAvailabilityInfo
{
    public int RoomId { get; init; }
    public string StatusLabel { get; init; } = string.Empty;
    public bool IsAvailable { get; init; }
    public string? Detail { get; init; }
}
