/*
 * Maps SystemSettings to its table. The database fills in 90 days of audit-log retention when no
 * value is given, and the licence key and stored trial-start text have length limits.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using RentApartment.Core.Entities;

namespace RentApartment.Data.Configurations;

internal sealed class SystemSettingsConfiguration
    : IEntityTypeConfiguration<SystemSettings>
{
    public void Configure(EntityTypeBuilder<SystemSettings> builder)
    {
        builder.ToTable("SystemSettings");

        builder.Property(s => s.AuditLogRetentionDays)
               .HasDefaultValue(90);
        builder.Property(s => s.LicenseKey).HasMaxLength(512);
        builder.Property(s => s.TrialStartStored).HasMaxLength(64);
    }
}
