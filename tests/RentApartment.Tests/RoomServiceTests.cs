using RentApartment.Core.Entities;
using RentApartment.Data.Services;
using RentApartment.Tests.Support;

namespace RentApartment.Tests;

public sealed class RoomServiceTests : DatabaseTest
{
    [Fact]
    public async Task Create_AddsRoom_AndRefusesSameNumber()
    {
        var property = await SeedPropertyAsync();
        var rooms = Get<IRoomService>();

        await AddRoomAsync(property.Id, "101");
        var (success, message) = await rooms.CreateAsync(new Room { PropertyId = property.Id, RoomNumber = "101" });

        Assert.False(success);
        Assert.Equal("เลขห้อง 101 มีอยู่แล้ว", message);
        Assert.Single(await rooms.GetAllAsync());
    }
}
