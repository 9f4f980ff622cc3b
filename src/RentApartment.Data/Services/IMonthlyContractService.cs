/*
 * Declares monthly rental contract operations. It lists and fetches contracts, lists rooms offered
 * for monthly rent and checks room availability. It can also create, update, terminate, end or
 * delete contracts.
 */
using RentApartment.Core.Entities;
using RentApartment.Core.Models;

namespace RentApartment.Data.Services;

public interface IMonthlyContractService
{
    Task<IReadOnlyList<MonthlyContract>> GetAllAsync(CancellationToken cancellationToken = default);
    Task<MonthlyContract?> GetByIdAsync(int id, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<Room>> GetMonthlyRentableRoomsAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// endDate is nullable, unlike the daily booking check, so availability can be asked for a
    /// contract with no set end. excludeContractId leaves one contract out of the check.
    /// </summary>
    Task<IReadOnlyList<RoomAvailabilityInfo>> GetRoomAvailabilityAsync(
        DateOnly startDate,
        DateOnly? endDate,
        int? excludeContractId = null,
        CancellationToken cancellationToken = default);

    Task<(bool Success, string Message)> CreateAsync(MonthlyContract contract, CancellationToken cancellationToken = default);
    Task<(bool Success, string Message)> UpdateAsync(MonthlyContract contract, CancellationToken cancellationToken = default);
    Task<(bool Success, string Message)> TerminateAsync(int id, CancellationToken cancellationToken = default);
    Task<(bool Success, string Message)> EndAsync(int id, CancellationToken cancellationToken = default);
    /// <summary>
    /// The Restrict relationship in MonthlyBillConfiguration refuses to delete a contract that
    /// still has bills.
    /// </summary>
    Task<(bool Success, string Message)> DeleteAsync(int id, CancellationToken cancellationToken = default);
}
