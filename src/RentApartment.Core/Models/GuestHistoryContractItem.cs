/*
 * Immutable record for one contract in a guest's history; a null EndDate gives a contract with no
 * end date.
 */
using RentApartment.Core.Enums;

namespace RentApartment.Core.Models;

public sealed record GuestHistoryContractItem(
    int Id,
    string RoomNumber,
    DateOnly StartDate,
    DateOnly? EndDate,
    ContractStatus Status,
    decimal MonthlyRent);
