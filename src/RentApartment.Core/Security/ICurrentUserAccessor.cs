/*
 * Resolves the current user's context asynchronously, with optional cancellation.
 */
namespace RentApartment.Core.Security;

public interface ICurrentUserAccessor
{
    Task<CurrentUserContext> GetAsync(CancellationToken cancellationToken = default);
}
