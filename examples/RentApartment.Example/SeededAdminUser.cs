// Stands in for the web front end's signed-in user: this example always acts as the seeded admin.
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Options;
using RentApartment.Core.Entities;
using RentApartment.Core.Options;
using RentApartment.Core.Security;

namespace RentApartment.Example;

public sealed class SeededAdminUser : ICurrentUserAccessor
{
    private readonly UserManager<ApplicationUser> _userManager;
    private readonly AdminSeedOptions _admin;
    /// <summary>
    /// Filled on the first GetAsync call and returned on later calls, so the user and its roles are
    /// looked up once per instance.
    /// </summary>
    private CurrentUserContext? _context;

    public SeededAdminUser(UserManager<ApplicationUser> userManager, IOptions<AdminSeedOptions> admin)
    {
        _userManager = userManager;
        _admin = admin.Value;
    }

    public async Task<CurrentUserContext> GetAsync(CancellationToken cancellationToken = default)
    {
        if (_context is not null)
            return _context;

        // Throws when the admin email has no account, so this must only be used after Program's
        // seeding has run.
        var user = await _userManager.FindByEmailAsync(_admin.Email)
            ?? throw new InvalidOperationException($"Admin {_admin.Email} is not seeded.");
        var roles = await _userManager.GetRolesAsync(user);
        // The address is fixed to loopback, and the display name falls back to the email.
        return _context = new CurrentUserContext(user.Id, user.Email!, user.DisplayName ?? user.Email!, "127.0.0.1", roles.ToList());
    }
}
