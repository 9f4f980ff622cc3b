/*
 * Tests the user management service built on ASP.NET Core Identity. The tests create, list, change
 * the role of and delete users, and check refusals of bad roles, duplicate emails, weak passwords,
 * self-deletion and an Employee caller. The inherited default caller is the Admin admin-1, so
 * every call has admin rights until a test calls SignIn.
 */
using RentApartment.Core.Constants;
using RentApartment.Data.Services;
using RentApartment.Tests.Support;

namespace RentApartment.Tests;

public sealed class UserManagementServiceTests : DatabaseTest
{
    /// <summary>
    /// Meets Identity's default password rules: length, digit, upper and lower case, and a symbol.
    /// "short" below breaks them.
    /// </summary>
    private const string Password = "Passw0rd!";

    [Fact]
    public async Task UsersJob_CreateListChangeRoleDelete()
    {
        var users = Get<IUserManagementService>();

        // The padded email is stored trimmed, as the tuple below shows.
        Assert.True((await users.CreateAsync(" staff@test.local ", "พนักงาน ก", Password, AppRoles.Employee)).Success);
        var created = Assert.Single(await users.GetAllAsync());
        Assert.Equal(("staff@test.local", "พนักงาน ก", AppRoles.Employee), (created.Email, created.DisplayName, created.Role));

        Assert.True((await users.UpdateRoleAsync(created.Id, AppRoles.Manager)).Success);
        Assert.Equal(AppRoles.Manager, Assert.Single(await users.GetAllAsync()).Role);

        // The second argument is the acting user's id; admin-1 differs from the new user's id, so
        // the self-deletion refusal does not apply.
        Assert.True((await users.DeleteAsync(created.Id, "admin-1")).Success);
        Assert.Empty(await users.GetAllAsync());
    }

    [Theory]
    [InlineData(AppRoles.Admin)]
    [InlineData("Superuser")]
    public async Task CreateAndUpdateRole_RefuseRolesOutsideAssignable(string role)
    {
        var users = Get<IUserManagementService>();
        Assert.True((await users.CreateAsync("a@test.local", "ก", Password, AppRoles.Employee)).Success);
        var id = Assert.Single(await users.GetAllAsync()).Id;

        Assert.Equal((false, "บทบาทไม่ถูกต้อง"), await users.CreateAsync("b@test.local", "ข", Password, role));
        Assert.Equal((false, "บทบาทไม่ถูกต้อง"), await users.UpdateRoleAsync(id, role));
        // Both refusals leave the existing user's role unchanged.
        Assert.Equal(AppRoles.Employee, Assert.Single(await users.GetAllAsync()).Role);
    }

    [Fact]
    public async Task Create_RefusesDuplicateEmailAndWeakPassword()
    {
        var users = Get<IUserManagementService>();
        Assert.True((await users.CreateAsync("a@test.local", "ก", Password, AppRoles.Owner)).Success);

        Assert.Equal((false, "อีเมลนี้มีผู้ใช้อยู่แล้ว"), await users.CreateAsync("a@test.local", "ข", Password, AppRoles.Owner));
        var weak = await users.CreateAsync("b@test.local", "ข", "short", AppRoles.Owner);

        Assert.False(weak.Success);
        // Only the presence of a message is checked, since its text comes from Identity's password
        // validation.
        Assert.False(string.IsNullOrWhiteSpace(weak.Message));
        Assert.Single(await users.GetAllAsync());
    }

    [Fact]
    public async Task Delete_RefusesOneself()
    {
        var users = Get<IUserManagementService>();
        Assert.True((await users.CreateAsync("a@test.local", "ก", Password, AppRoles.Owner)).Success);
        var id = Assert.Single(await users.GetAllAsync()).Id;

        // The same id as both target and actor is refused, and the user remains.
        Assert.Equal((false, "ลบบัญชีของตัวเองไม่ได้"), await users.DeleteAsync(id, id));
        Assert.Single(await users.GetAllAsync());
    }

    [Fact]
    public async Task EmployeeCaller_SeesNoUsers_AndCannotCreate()
    {
        var users = Get<IUserManagementService>();
        Assert.True((await users.CreateAsync("a@test.local", "ก", Password, AppRoles.Owner)).Success);

        SignIn(AppRoles.Employee);

        // An Employee caller gets an empty list, not a refusal, even though one user exists.
        Assert.Empty(await users.GetAllAsync());
        Assert.Equal((false, "ไม่มีสิทธิ์ดำเนินการนี้"), await users.CreateAsync("b@test.local", "ข", Password, AppRoles.Employee));
    }
}
