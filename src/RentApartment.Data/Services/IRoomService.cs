/*
 * Declares basic room management. It lists all rooms and fetches one by id, which may return null.
 * It can create, update or delete rooms, each reporting a success flag and message.
 */
using RentApartment.Core.Entities;

namespace RentApartment.Data.Services;

public interface IRoomService
{
    Task<IReadOnlyList<Room>> GetAllAsync(CancellationToken cancellationToken = default);
    Task<Room?> GetByIdAsync(int id, CancellationToken cancellationToken = default);
    Task<(bool Success, string Message)> CreateAsync(Room room, CancellationToken cancellationToken = default);
    Task<(bool Success, string Message)> UpdateAsync(Room room, CancellationToken cancellationToken = default);
    Task<(bool Success, string Message)> DeleteAsync(int id, CancellationToken cancellationToken = default);
}
