/*
 * Seeds and exercises the rent-apartment libraries from a console host. Three option sections are
 * bound from configuration, and services are registered for a PostgreSQL context, Identity and the
 * domain services, with SeededAdminUser acting as the current user. Everything then runs in one
 * async scope. The database is created if it is missing, and roles, the admin account, the default
 * property and the system settings are seeded. A fixed walk follows through rates, rooms, a guest,
 * a daily booking, a monthly contract with meter readings and a bill, a staff user, the dashboard
 * and recent audit entries.
 */
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;
using RentApartment.Core.Constants;
using RentApartment.Core.Display;
using RentApartment.Core.Entities;
using RentApartment.Core.Enums;
using RentApartment.Core.Licensing;
using RentApartment.Core.Models;
using RentApartment.Core.Options;
using RentApartment.Core.Security;
using RentApartment.Data;
using RentApartment.Data.Services;
using RentApartment.Example;

// The host's part: configuration, dependency injection, the database and seeding.
var builder = Host.CreateApplicationBuilder(new HostApplicationBuilderSettings
{
    Args = args,
    ContentRootPath = AppContext.BaseDirectory,
});
var config = builder.Configuration;
var services = builder.Services;

// Each options type binds the section named by its own SectionName constant; the admin values are
// read back through IOptions at seeding time and in SeededAdminUser.
services.Configure<AdminSeedOptions>(config.GetSection(AdminSeedOptions.SectionName));
services.Configure<PropertySeedOptions>(config.GetSection(PropertySeedOptions.SectionName));
services.Configure<LicenseOptions>(config.GetSection(LicenseOptions.SectionName));
// The connection string is looked up by the name in DataLayer.ConnectionStringName, and the
// factory is registered with a scoped lifetime rather than the library's default.
services.AddDbContextFactory<RentApartmentDbContext>(
    o => o.UseNpgsql(config.GetConnectionString(DataLayer.ConnectionStringName)),
    ServiceLifetime.Scoped);
// Identity core with roles, stored through the same context, supplies the UserManager and
// RoleManager used for seeding here and by UserManagementService.
services.AddIdentityCore<ApplicationUser>().AddRoles<IdentityRole>().AddEntityFrameworkStores<RentApartmentDbContext>();
services.AddSingleton<RentApartmentLicenseVerifier>();
services.AddSingleton<IMachineIdProvider, MachineIdProvider>();
// Every service that asks for the current user gets SeededAdminUser, so the whole walk below acts
// as the seeded admin; being scoped, it keeps one cached lookup for the scope.
services.AddScoped<ICurrentUserAccessor, SeededAdminUser>();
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

using var host = builder.Build();
// One scope serves the whole run, so each scoped service, including SeededAdminUser, is a single
// instance shared by all the steps.
await using var scope = host.Services.CreateAsyncScope();
var sp = scope.ServiceProvider;
T Get<T>() where T : notnull => sp.GetRequiredService<T>();

// Creates the schema only when the database does not exist yet; it must come before role and user
// seeding, which write through the context.
await Get<RentApartmentDbContext>().Database.EnsureCreatedAsync();
var roleManager = Get<RoleManager<IdentityRole>>();
// Only missing roles are created, so running the program again adds no duplicates.
foreach (var role in AppRoles.All)
{
    if (!await roleManager.RoleExistsAsync(role))
        await roleManager.CreateAsync(new IdentityRole(role));
}

var admin = Get<IOptions<AdminSeedOptions>>().Value;
var userManager = Get<UserManager<ApplicationUser>>();
// The admin is created only when no account has the configured email; a password or user name that
// Identity rejects throws with its joined messages, which ends the program before the walk starts.
if (await userManager.FindByEmailAsync(admin.Email) is null)
{
    var adminUser = new ApplicationUser { UserName = admin.Email, Email = admin.Email, DisplayName = admin.DisplayName };
    var created = await userManager.CreateAsync(adminUser, admin.Password);
    if (!created.Succeeded)
        throw new InvalidOperationException(string.Join(" ", created.Errors.Select(e => e.Description)));
    // Runs after role seeding, so the Admin role already exists when it is assigned.
    await userManager.AddToRoleAsync(adminUser, AppRoles.Admin);
}

// The returned property supplies the Id that every room below is created under.
var property = await Get<IPropertyService>().EnsureDefaultAsync();
await Get<ISystemSettingsService>().EnsureDefaultAsync();
Console.WriteLine($"อพาร์ต: {property.Name}");

// A short walk through the libraries; a step that fails makes the program exit with 1.
void Step(string name, (bool Success, string Message) result)
{
    Console.WriteLine($"{name}: {(result.Success ? "สำเร็จ" : "ไม่สำเร็จ")} {result.Message}");
    // A failure only sets the exit code; the following steps still run.
    if (!result.Success)
        Environment.ExitCode = 1;
}

var license = Get<ILicenseService>();
var status = await license.GetStatusAsync();
Console.WriteLine($"ใบอนุญาต: {status.Status}, เหลือ {status.DaysLeft} วัน, เขียนได้: {status.AllowsWrite}");
Console.WriteLine($"แบนเนอร์: {status.GetBannerMessage()}");
Console.WriteLine($"Machine ID: {await license.GetMachineIdAsync()}");

var properties = Get<IPropertyService>();
Step("ตั้งอัตราน้ำ/ไฟ", await properties.UpdateUtilityRatesAsync(property.Id, 18m, 8m));
// Re-read after the update so the printed rates are the stored ones, not those of the object
// fetched before.
property = (await properties.GetDefaultAsync())!;
Console.WriteLine($"อัตรา: น้ำ {property.WaterUnitRate:N2} บาท/หน่วย, ไฟ {property.ElectricUnitRate:N2} บาท/หน่วย");

var rooms = Get<IRoomService>();
// One room rents only by the day and one only by the month; later steps read dailyRoom.Id and
// monthlyRoom.Id from these same objects after they are created.
var dailyRoom = new Room { PropertyId = property.Id, RoomNumber = "101", Floor = 1, RentalMode = RentalMode.DailyOnly, DailyRate = 600m };
var monthlyRoom = new Room { PropertyId = property.Id, RoomNumber = "201", Floor = 2, RentalMode = RentalMode.MonthlyOnly, MonthlyRate = 3500m };
Step("เพิ่มห้อง 101", await rooms.CreateAsync(dailyRoom));
Step("เพิ่มห้อง 201", await rooms.CreateAsync(monthlyRoom));

var guests = Get<IGuestService>();
var guest = new Guest { GuestType = GuestType.Individual, FullName = "สมชาย ใจดี", Phone = "081-234-5678" };
Step("เพิ่มลูกค้า", await guests.CreateAsync(guest));

var today = DateOnly.FromDateTime(DateTime.Today);
var bookings = Get<IDailyBookingService>();
// A check-out two days after check-in gives a two-night range; the booking is tied to the guest by
// guest.Id, which was set on the object when the guest was saved.
var booking = new DailyBooking { RoomId = dailyRoom.Id, GuestId = guest.Id, GuestName = "", CheckInDate = today, CheckOutDate = today.AddDays(2) };
Step("จองรายวัน", await bookings.CreateAsync(booking));
// Check-in, payment and check-out run in this order on the same booking Id.
Step("เช็คอิน", await bookings.CheckInAsync(booking.Id));
Step("ชำระ", await bookings.MarkPaidAsync(booking.Id));
Step("เช็คเอาต์", await bookings.CheckOutAsync(booking.Id));
// Reloaded so that the title and total shown reflect the booking after check-out; the room is
// re-read as well, for its current status.
booking = (await bookings.GetByIdAsync(booking.Id))!;
Console.WriteLine($"{DailyBillDisplay.FormatBillNumber(booking.Id)} {DailyBillDisplay.GetDocumentTitle(booking)}: " +
    $"{DailyBillDisplay.GetTotalAmount(booking):N2} บาท, ห้อง {(await rooms.GetByIdAsync(dailyRoom.Id))!.Status}");

// The contract starts on the first of the current month, which is the same year and month used
// below for the meter reading and the bill.
var contract = new MonthlyContract
{
    RoomId = monthlyRoom.Id, GuestId = guest.Id, TenantName = "", StartDate = new DateOnly(today.Year, today.Month, 1),
    MonthlyRent = 3500m, Deposit = 7000m, CommonAreaFee = 200m,
};
Step("ทำสัญญารายเดือน", await Get<IMonthlyContractService>().CreateAsync(contract));
var meter = await Get<IMeterReadingService>().UpsertAsync(monthlyRoom.Id, today.Year, today.Month, 112m, 1450m, 100m, 1300m);
// UpsertAsync returns a result with Success and Message rather than a tuple, so those two values
// are repacked for Step.
Step("บันทึกมิเตอร์", (meter.Success, meter.Message));

var bills = Get<IMonthlyBillService>();
// The draft for this contract and month is assumed to exist; its amounts are copied field by field
// into the bill that is saved next.
var draft = (await bills.GetBillDraftAsync(contract.Id, today.Year, today.Month))!;
Console.WriteLine($"ร่างบิล: {draft.MeterSummary}; น้ำ {draft.WaterAmount:N2}, ไฟ {draft.ElectricAmount:N2}");
var bill = new MonthlyBill
{
    MonthlyContractId = contract.Id, BillingYear = today.Year, BillingMonth = today.Month,
    RentAmount = draft.RentAmount, CommonAreaAmount = draft.CommonAreaAmount, ParkingAmount = draft.ParkingAmount,
    GarbageAmount = draft.GarbageAmount, OtherMonthlyAmount = draft.OtherMonthlyAmount,
    OtherMonthlyDescription = draft.OtherMonthlyDescription, WaterAmount = draft.WaterAmount, ElectricAmount = draft.ElectricAmount,
};
Step("ออกบิล", await bills.CreateAsync(bill));
Step("ชำระบิล", await bills.MarkPaidAsync(bill.Id));
// Reloaded after payment so that the status-based title and the total come from the stored bill.
bill = (await bills.GetByIdAsync(bill.Id))!;
Console.WriteLine($"{BillDisplay.FormatBillNumber(bill.Id, bill.BillingYear, bill.BillingMonth)} {BillDisplay.GetDocumentTitle(bill.Status)} " +
    $"{BillDisplay.FormatPeriodThai(bill.BillingYear, bill.BillingMonth)}: {bill.TotalAmount:N2} บาท");
foreach (var line in BillDisplay.GetLineItems(bill))
    Console.WriteLine($"  {line.Label} {line.Amount:N2}");

var users = Get<IUserManagementService>();
// The acting user is the seeded admin, whose role PermissionRules grants every permission; on a
// second run the email already exists, so this step reports failure and sets exit code 1.
Step("เพิ่มผู้ใช้", await users.CreateAsync("staff@example.local", "พนักงาน", "Staff#2026", AppRoles.Employee));
// Each user is listed with the first of its roles, shown through RoleLabels.
foreach (var user in await users.GetAllAsync())
    Console.WriteLine($"  ผู้ใช้ {user.Email} ({RoleLabels.GetRole(user.Role)})");

var summary = await Get<IDashboardService>().GetSummaryAsync();
Console.WriteLine($"แดชบอร์ด: ห้อง {summary.TotalRooms}, มีผู้พัก {summary.OccupiedRooms}, สัญญา {summary.ActiveContracts}, " +
    $"รายได้เดือนนี้ {summary.TotalRevenueThisMonth:N2} บาท");

Console.WriteLine("บันทึกล่าสุด:");
// Take = 5 caps the listing at five entries.
foreach (var entry in await Get<IAuditLogService>().GetLogsAsync(new AuditLogFilter { Take = 5 }))
    Console.WriteLine($"  {AuditDisplay.GetCategoryLabel(entry.Category)} · {AuditDisplay.GetActionLabel(entry.Action)} · {entry.Message}");
