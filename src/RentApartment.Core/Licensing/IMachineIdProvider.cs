/*
 * Supplies a machine identifier string asynchronously, with optional cancellation.
 */
namespace RentApartment.Core.Licensing;

public interface IMachineIdProvider
{
    Task<string> GetMachineIdAsync(CancellationToken cancellationToken = default);
}
