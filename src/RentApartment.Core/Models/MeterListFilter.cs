/*
 * Holds an optional reading year and month used to narrow a meter list.
 */
namespace RentApartment.Core.Models;

public sealed class MeterListFilter
{
    public int? ReadingYear { get; set; }
    public int? ReadingMonth { get; set; }
}
