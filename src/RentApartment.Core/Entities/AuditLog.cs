/*
 * Record of one user action. Category and Action are turned into labels by AuditDisplay, while the
 * user, entity and IP fields may stay null.
 */
using RentApartment.Core.Enums;

namespace RentApartment.Core.Entities;

/// <summary>บันทึกกิจกรรมของผู้ใช้</summary>
public sealed class AuditLog : EntityBase
{
    public AuditLogCategory Category { get; set; }

    public required string Action { get; set; }

    public string? UserId { get; set; }

    public string? UserEmail { get; set; }

    public string? UserDisplayName { get; set; }

    public required string Message { get; set; }

    public string? EntityType { get; set; }

    public string? EntityId { get; set; }

    public string? IpAddress { get; set; }
}
