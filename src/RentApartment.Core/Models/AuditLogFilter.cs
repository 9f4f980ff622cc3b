/*
 * Holds nullable criteria for an audit log query, with a Take count defaulting to 200.
 */
using RentApartment.Core.Enums;

namespace RentApartment.Core.Models;

public sealed class AuditLogFilter
{
    public AuditLogCategory? Category { get; set; }
    public string? UserEmail { get; set; }
    public DateOnly? FromDate { get; set; }
    public DateOnly? ToDate { get; set; }
    public int Take { get; set; } = 200;
}
