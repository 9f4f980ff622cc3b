/*
 * Gives every test class a private PostgreSQL database and the real data services. Before each
 * test it builds a service container, creates the schema and the app roles, and it drops that
 * database afterwards. Get resolves from one scope kept for the whole test, so each scoped
 * service, including the context behind Db, is a single instance per test. The helper methods
 * create rows through the services and fail the test with the service's own message when a step is
 * refused.
 */
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Hosting;
using Npgsql;
using RentApartment.Core.Constants;
using RentApartment.Core.Entities;
using RentApartment.Core.Licensing;
using RentApartment.Core.Options;
using RentApartment.Core.Security;
using RentApartment.Data;
using RentApartment.Data.Services;

namespace RentApartment.Tests.Support;

/// <summary>
/// Each test gets a fresh database on the server named by ConnectionStrings__RentApartmentDb and
/// the real services wired as a caller wires them; the signed-in user is the caller's part.
/// </summary>
public abstract class DatabaseTest : IAsyncLifetime
{
    private ServiceProvider _root = null!;
    private AsyncServiceScope _scope;

    /// <summary>
    /// Starts as an Admin. The container holds this same object, and GetAsync reads Context on
    /// every call, so SignIn takes effect even for services already resolved.
    /// </summary>
    protected TestCurrentUser User { get; } = new();
    protected LicenseOptions LicenseOptions { get; } = new() { AppSecret = "test-secret", TrialDays = 15 };
    /// <summary>
    /// Its Name is what EnsureDefaultAsync gives a newly seeded property, as the property tests
    /// expect.
    /// </summary>
    protected PropertySeedOptions PropertySeed { get; } = new() { Name = "อพาร์ตทดสอบ" };

    protected T Get<T>() where T : notnull => _scope.ServiceProvider.GetRequiredService<T>();

    protected RentApartmentDbContext Db => Get<RentApartmentDbContext>();

    public async Task InitializeAsync()
    {
        var server = Environment.GetEnvironmentVariable("ConnectionStrings__RentApartmentDb");
        if (string.IsNullOrWhiteSpace(server))
        {
            throw new InvalidOperationException(
                "ConnectionStrings__RentApartmentDb is not set: run the tests through scripts/with-postgres.sh.");
        }

        // The variable supplies only the server details; the database name is replaced by one
        // built from a GUID without dashes, so each test gets a database of its own.
        var connectionString = new NpgsqlConnectionStringBuilder(server)
        {
            Database = "ra_test_" + Guid.NewGuid().ToString("N"),
        }.ConnectionString;

        var services = new ServiceCollection();
        services.AddLogging();
        // Registered with scoped lifetime, so the context resolved by Db lives and dies with the
        // test's scope.
        services.AddDbContextFactory<RentApartmentDbContext>(o => o.UseNpgsql(connectionString), ServiceLifetime.Scoped);
        // Identity stores its users and roles in the same database context, which is what
        // RoleManager and the user service rely on.
        services.AddIdentityCore<ApplicationUser>().AddRoles<IdentityRole>().AddEntityFrameworkStores<RentApartmentDbContext>();
        services.AddSingleton(Microsoft.Extensions.Options.Options.Create(LicenseOptions));
        services.AddSingleton(Microsoft.Extensions.Options.Options.Create(PropertySeed));
        services.AddSingleton<IHostEnvironment>(new TestHostEnvironment());
        services.AddSingleton<RentApartmentLicenseVerifier>();
        services.AddSingleton<IMachineIdProvider, MachineIdProvider>();
        // Registers the User instance itself, so tests change the caller by setting User.Context.
        services.AddSingleton<ICurrentUserAccessor>(User);
        services.AddScoped<ILicenseService, LicenseService>();
        services.AddScoped<IAuthorizationChecker, AuthorizationChecker>();
        services.AddScoped<IAuditLogService, AuditLogService>();
        services.AddScoped<IPropertyService, PropertyService>();
        services.AddScoped<ISystemSettingsService, SystemSettingsService>();
        services.AddScoped<IRoomService, RoomService>();
        services.AddScoped<IGuestService, GuestService>();
        services.AddScoped<IDailyBookingService, DailyBookingService>();
        services.AddScoped<IMonthlyContractService, MonthlyContractService>();
        services.AddScoped<IMeterReadingService, MeterReadingService>();
        services.AddScoped<IMonthlyBillService, MonthlyBillService>();
        services.AddScoped<IDashboardService, DashboardService>();
        services.AddScoped<IUserManagementService, UserManagementService>();

        _root = services.BuildServiceProvider();
        // One scope is created here and held until DisposeAsync; every Get call resolves from it.
        _scope = _root.CreateAsyncScope();
        // Builds the tables straight from the model; the randomly named database is created first
        // if it does not exist.
        await Db.Database.EnsureCreatedAsync();

        var roles = Get<RoleManager<IdentityRole>>();
        // Each role in AppRoles.All is created so the user tests can assign them.
        foreach (var role in AppRoles.All)
        {
            await roles.CreateAsync(new IdentityRole(role));
        }
    }

    public async Task DisposeAsync()
    {
        // Drops the database through the context before disposing the scope that owns it; the
        // other order would use a disposed context.
        await Db.Database.EnsureDeletedAsync();
        await _scope.DisposeAsync();
        await _root.DisposeAsync();
    }

    /// <summary>
    /// Signs in a user of the given role (the caller's part: the web front end's signed-in user).
    /// </summary>
    protected void SignIn(string role, string userId = "user-1") =>
        User.Context = new CurrentUserContext(userId, $"{role.ToLowerInvariant()}@test.local", role, "127.0.0.1", [role]);

    /// <summary>
    /// Sets the rates on the property the service returned and saves through Db; the defaults of 18
    /// for water and 8 for electricity are what the tests use unless they pass others.
    /// </summary>
    protected async Task<Property> SeedPropertyAsync(decimal waterRate = 18m, decimal electricRate = 8m)
    {
        var property = await Get<IPropertyService>().EnsureDefaultAsync();
        property.WaterUnitRate = waterRate;
        property.ElectricUnitRate = electricRate;
        await Db.SaveChangesAsync();
        return property;
    }

    protected async Task<Room> AddRoomAsync(
        int propertyId,
        string number,
        RentApartment.Core.Enums.RentalMode mode = RentApartment.Core.Enums.RentalMode.Both,
        decimal? dailyRate = 500m,
        decimal? monthlyRate = 3000m)
    {
        // The same Room object is returned after the service saves it, so callers read its Id from
        // it.
        var room = new Room { PropertyId = propertyId, RoomNumber = number, RentalMode = mode, DailyRate = dailyRate, MonthlyRate = monthlyRate };
        var (success, message) = await Get<IRoomService>().CreateAsync(room);
        // A refused step fails the test with the service's message as the assert text.
        Assert.True(success, message);
        return room;
    }

    protected async Task<Guest> AddGuestAsync(string name = "สมชาย ใจดี", string? phone = "081-234-5678")
    {
        var guest = new Guest { GuestType = RentApartment.Core.Enums.GuestType.Individual, FullName = name, Phone = phone };
        var (success, message) = await Get<IGuestService>().CreateAsync(guest);
        Assert.True(success, message);
        return guest;
    }

    protected async Task<DailyBooking> BookAsync(int roomId, int guestId, DateOnly checkIn, int nights = 2)
    {
        // Checkout is check-in plus nights; with the default of two nights from day 3 it falls on
        // day 5.
        var booking = new DailyBooking { RoomId = roomId, GuestId = guestId, GuestName = "", CheckInDate = checkIn, CheckOutDate = checkIn.AddDays(nights) };
        var (success, message) = await Get<IDailyBookingService>().CreateAsync(booking);
        Assert.True(success, message);
        return booking;
    }

    protected async Task<MonthlyContract> AddContractAsync(int roomId, int guestId, DateOnly start, DateOnly? end = null, decimal rent = 3000m)
    {
        // An empty TenantName is passed on purpose; the contract test shows the service fills it
        // from the guest.
        var contract = new MonthlyContract { RoomId = roomId, GuestId = guestId, TenantName = "", StartDate = start, EndDate = end, MonthlyRent = rent };
        var (success, message) = await Get<IMonthlyContractService>().CreateAsync(contract);
        Assert.True(success, message);
        return contract;
    }

    private sealed class TestHostEnvironment : IHostEnvironment
    {
        public string EnvironmentName { get; set; } = "Test";
        public string ApplicationName { get; set; } = "RentApartment.Tests";
        public string ContentRootPath { get; set; } = AppContext.BaseDirectory;
        public IFileProvider ContentRootFileProvider { get; set; } = new NullFileProvider();
    }
}

/// <summary>
/// The caller's signed-in user; null means nobody is signed in.
/// </summary>
public sealed class TestCurrentUser : ICurrentUserAccessor
{
    /// <summary>
    /// Defaults to an Admin signed in as admin-1, so tests that never call SignIn run with full
    /// rights.
    /// </summary>
    public CurrentUserContext? Context { get; set; } =
        new("admin-1", "admin@test.local", "Admin", "127.0.0.1", [AppRoles.Admin]);

    /// <summary>
    /// When Context has been set to null, callers get a null result; the operator only silences the
    /// nullable warning.
    /// </summary>
    public Task<CurrentUserContext> GetAsync(CancellationToken cancellationToken = default) => Task.FromResult(Context!);
}
