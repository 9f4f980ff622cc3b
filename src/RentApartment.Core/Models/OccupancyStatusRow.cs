/*
 * Immutable record pairing a status's numeric value and label with its count and percentage.
 */
namespace RentApartment.Core.Models;

public sealed record OccupancyStatusRow(int StatusValue, string StatusLabel, int Count, decimal Percentage);
