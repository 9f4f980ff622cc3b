/*
 * Provides the Entity Framework Core context that holds the Identity tables for ApplicationUser
 * alongside the rental entity sets. It builds its model from the configuration classes found in
 * this assembly. Both save methods stamp UTC timestamps on tracked EntityBase entries before the
 * base save runs.
 */
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using RentApartment.Core.Entities;

namespace RentApartment.Data;

public sealed class RentApartmentDbContext : IdentityDbContext<ApplicationUser>
{
    public RentApartmentDbContext(DbContextOptions<RentApartmentDbContext> options)
        : base(options)
    {
    }

    /// <summary>
    /// Each set property calls Set&lt;T&gt;() on access instead of keeping a stored field.
    /// </summary>
    public DbSet<Property> Properties => Set<Property>();
    public DbSet<Room> Rooms => Set<Room>();
    public DbSet<DailyBooking> DailyBookings => Set<DailyBooking>();
    public DbSet<Guest> Guests => Set<Guest>();
    public DbSet<MonthlyContract> MonthlyContracts => Set<MonthlyContract>();
    public DbSet<MonthlyBill> MonthlyBills => Set<MonthlyBill>();
    public DbSet<MeterReading> MeterReadings => Set<MeterReading>();
    public DbSet<SystemSettings> SystemSettings => Set<SystemSettings>();
    public DbSet<AuditLog> AuditLogs => Set<AuditLog>();

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // The base call configures the Identity tables first, so the assembly configurations
        // applied next can build on or override that mapping.
        base.OnModelCreating(modelBuilder);
        modelBuilder.ApplyConfigurationsFromAssembly(typeof(RentApartmentDbContext).Assembly);
    }

    public override int SaveChanges()
    {
        // Timestamps are set before the base save so they are written in the same round trip.
        ApplyTimestamps();
        return base.SaveChanges();
    }

    public override Task<int> SaveChangesAsync(CancellationToken cancellationToken = default)
    {
        ApplyTimestamps();
        return base.SaveChangesAsync(cancellationToken);
    }

    private void ApplyTimestamps()
    {
        // A single captured time gives every entry in one save the same stamp.
        var now = DateTime.UtcNow;
        foreach (var entry in ChangeTracker.Entries<EntityBase>())
        {
            // Added entries get only CreatedAt and Modified entries get only UpdatedAt. Deleted
            // and unchanged entries are left as they are.
            if (entry.State == EntityState.Added)
            {
                entry.Entity.CreatedAt = now;
            }
            else if (entry.State == EntityState.Modified)
            {
                entry.Entity.UpdatedAt = now;
            }
        }
    }
}
