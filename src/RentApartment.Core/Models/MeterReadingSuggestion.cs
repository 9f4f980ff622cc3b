/*
 * Immutable carrier of previous water and electric readings, with an optional source hint.
 */
namespace RentApartment.Core.Models;

public sealed class MeterReadingSuggestion
{
    public decimal WaterPreviousReading { get; init; }
    public decimal ElectricPreviousReading { get; init; }
    public string? SourceHint { get; init; }
}
