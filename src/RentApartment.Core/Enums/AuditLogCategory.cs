namespace RentApartment.Core.Enums;

/// <summary>ประเภท Log ใน Audit</summary>
public enum AuditLogCategory
{
    /// <summary>
    /// Explicit values are stored; do not renumber them.
    /// </summary>
    Authentication = 1,
    Operation = 2,
}
