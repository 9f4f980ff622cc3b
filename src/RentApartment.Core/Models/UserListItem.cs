/*
 * Immutable user list row, where Id, Email and Role must be set when it is created.
 */
namespace RentApartment.Core.Models
{
    public sealed class UserListItem
    {
        public required string Id { get; init; }
        public required string Email { get; init; }
        public string? DisplayName { get; init; }
        public required string Role { get; init; }
    }
}
