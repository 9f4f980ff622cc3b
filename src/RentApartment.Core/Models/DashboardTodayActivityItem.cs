/*
 * Immutable positional record for one of today's dashboard activities, compared by value.
 */
namespace RentApartment.Core.Models;

public sealed record DashboardTodayActivityItem(
    string ActivityType,
    string RoomNumber,
    string GuestName,
    DateOnly Date,
    string StatusLabel);
