/*
 * Immutable positional record holding a user's id, email, display name, IP address and roles.
 */
namespace RentApartment.Core.Security
{
    /// <summary>
    /// Record equality compares Roles by list reference, not by the role strings.
    /// </summary>
    public sealed record CurrentUserContext(
        string UserId,
        string Email,
        string DisplayName,
        string IpAddress,
        IReadOnlyList<string> Roles
    );
}
