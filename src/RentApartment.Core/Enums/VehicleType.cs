/*
 * Values start at 1, and Other is placed apart at 99.
 */
namespace RentApartment.Core.Enums;

public enum VehicleType
{
    Car = 1,
    Motorcycle = 2,
    Pickup = 3,
    Van = 4,
    Truck = 5,
    Other = 99,
}
