/*
 * Values start at 1, so the zero default matches no state.
 */
namespace RentApartment.Core.Enums;

public enum ContractStatus
{
    Active = 1,
    Ended = 2,
    Terminated = 3,
}
