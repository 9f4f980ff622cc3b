/*
 * Declares access to the default property. GetDefaultAsync returns a nullable read, while
 * EnsureDefaultAsync always returns a Property. There are also updates for water and electricity
 * unit rates and for profile details, including a bill footer note.
 */
using RentApartment.Core.Entities;

namespace RentApartment.Data.Services;

public interface IPropertyService
{
    Task<Property?> GetDefaultAsync(CancellationToken cancellationToken = default);
    Task<Property> EnsureDefaultAsync(CancellationToken cancellationToken = default);
    Task<(bool Success, string Message)> UpdateUtilityRatesAsync(
        int propertyId,
        decimal waterUnitRate,
        decimal electricUnitRate,
        CancellationToken cancellationToken = default);

    Task<(bool Success, string Message)> UpdateProfileAsync(
        int propertyId,
        string name,
        string? address,
        string? phone,
        string? taxId,
        string? email,
        string? billFooterNote,
        CancellationToken cancellationToken = default);
}
