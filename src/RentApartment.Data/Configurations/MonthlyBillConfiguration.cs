/*
 * Maps the MonthlyBill entity to the MonthlyBills table for Entity Framework Core. It stores the
 * status as an integer, sets each amount column configured here to decimal(18,2), and caps the
 * lengths of the free-text fields. Each bill belongs to one MonthlyContract through
 * MonthlyContractId. The delete behaviour is Restrict, so removing a contract that still has bills
 * is refused instead of cascading, and its bills must be deleted first.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using RentApartment.Core.Entities;

namespace RentApartment.Data.Configurations;

internal sealed class MonthlyBillConfiguration : IEntityTypeConfiguration<MonthlyBill>
{
    public void Configure(EntityTypeBuilder<MonthlyBill> builder)
    {
        builder.ToTable("MonthlyBills");

        // Saved rows depend on the numeric values behind Status, so renumbering its values would
        // change the meaning of bills already stored.
        builder.Property(b => b.Status)
               .HasConversion<int>();

        // Precision 18 with scale 2 allows up to 16 digits before the decimal point and 2 after,
        // e.g. 12500.50.
        builder.Property(b => b.RentAmount)
               .HasPrecision(18, 2);

        builder.Property(b => b.CommonAreaAmount)
               .HasPrecision(18, 2);

        builder.Property(b => b.ParkingAmount)
               .HasPrecision(18, 2);

        builder.Property(b => b.GarbageAmount)
               .HasPrecision(18, 2);

        builder.Property(b => b.OtherMonthlyAmount)
               .HasPrecision(18, 2);

        // Description fields
        builder.Property(b => b.OtherMonthlyDescription)
               .HasMaxLength(200);

        // -------------------------
        // ค่าใช้จ่าย
        // -------------------------
        builder.Property(b => b.WaterAmount)
               .HasPrecision(18, 2);

        builder.Property(b => b.ElectricAmount)
               .HasPrecision(18, 2);

        builder.Property(b => b.OtherAmount)
               .HasPrecision(18, 2);

        builder.Property(b => b.TotalAmount)
               .HasPrecision(18, 2);

        // -------------------------
        // ข้อความ
        // -------------------------
        builder.Property(b => b.OtherDescription)
               .HasMaxLength(200);

        builder.Property(b => b.Notes)
               .HasMaxLength(1000);

        // -------------------------
        // Relationship
        // -------------------------
        builder.HasOne(b => b.MonthlyContract)
               .WithMany(c => c.MonthlyBills)
               .HasForeignKey(b => b.MonthlyContractId)
               .OnDelete(DeleteBehavior.Restrict);

        // Indexes
        builder.HasIndex(b => b.MonthlyContractId);

        // Serves queries that pick bills for one billing year and month and then narrow them by
        // status.
        builder.HasIndex(b => new
        {
            b.BillingYear,
            b.BillingMonth,
            b.Status
        });

        // The database rejects a second bill for the same contract, year and month. Status is not
        // in this key, so a cancelled bill still takes up its month.
        builder.HasIndex(b => new
        {
            b.MonthlyContractId,
            b.BillingYear,
            b.BillingMonth
        }).IsUnique();
    }
}
