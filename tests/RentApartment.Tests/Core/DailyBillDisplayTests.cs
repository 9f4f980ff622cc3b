/*
 * Tests DailyBillDisplay, which formats a DailyBooking together with its Room and optional Guest
 * for a daily bill. The Booking helper fixes a three-night stay at a default rate of 500, so
 * totals and line items can be compared with the 3 × 500 = 1500 breakdown.
 */
using RentApartment.Core.Display;
using RentApartment.Core.Entities;
using RentApartment.Core.Enums;

namespace RentApartment.Tests.Core;

public sealed class DailyBillDisplayTests
{
    private static readonly DateOnly CheckIn = new(2024, 3, 1);

    /// <summary>
    /// Only the total, rate, guest and payment time vary; Id 42 and the padded GuestName are fixed,
    /// so number and name formatting can be checked on the same booking.
    /// </summary>
    private static DailyBooking Booking(decimal? total, decimal? rate = 500m, Guest? guest = null, DateTime? paidAt = null) => new()
    {
        Id = 42, GuestName = "  สมชาย   ใจดี ", Guest = guest, Room = new Room { RoomNumber = "101", DailyRate = rate },
        CheckInDate = CheckIn, CheckOutDate = CheckIn.AddDays(3), TotalAmount = total, PaidAt = paidAt,
    };

    [Fact]
    public void GuestNameCompanyAndAddress()
    {
        var company = new Guest { GuestType = GuestType.Company, CompanyName = " บริษัท  ก ", ContactPersonName = " คุณเอ ", AddressLine = "1/2", Province = "เชียงใหม่" };

        // For a company guest, the contact person's trimmed name is used instead of the booking's
        // GuestName.
        Assert.Equal("คุณเอ", DailyBillDisplay.FormatGuestName(Booking(null, guest: company)));
        Assert.Equal("สมชาย ใจดี", DailyBillDisplay.FormatGuestName(Booking(null)));
        Assert.Equal("บริษัท ก", DailyBillDisplay.FormatCompanyNameForBill(company));
        Assert.Null(DailyBillDisplay.FormatCompanyNameForBill(new Guest { GuestType = GuestType.Individual, CompanyName = "บริษัท" }));
        Assert.Equal("1/2 เชียงใหม่", DailyBillDisplay.FormatGuestAddress(company));
        Assert.Null(DailyBillDisplay.FormatGuestAddress(new Guest()));
        Assert.Null(DailyBillDisplay.FormatGuestAddress(null));
    }

    [Fact]
    public void NumberTitleAndPaymentStatus()
    {
        // Bill numbers pad the id to six digits after D, and longer ids keep all their digits.
        Assert.Equal("D000042", DailyBillDisplay.FormatBillNumber(42));
        Assert.Equal("D1234567", DailyBillDisplay.FormatBillNumber(1234567));
        // A set PaidAt turns the title into the receipt form and the status into paid; without it
        // the bill is an invoice awaiting payment.
        Assert.Equal(("ใบเสร็จรับเงิน (รายวัน)", "ชำระแล้ว"),
            (DailyBillDisplay.GetDocumentTitle(Booking(1500m, paidAt: DateTime.UtcNow)), DailyBillDisplay.GetPaymentStatus(Booking(1500m, paidAt: DateTime.UtcNow))));
        Assert.Equal(("ใบแจ้งหนี้ (รายวัน)", "รอชำระ"), (DailyBillDisplay.GetDocumentTitle(Booking(1500m)), DailyBillDisplay.GetPaymentStatus(Booking(1500m))));
        Assert.False(DailyBillDisplay.CanIssueInvoice(BookingStatus.Cancelled));
        Assert.True(DailyBillDisplay.CanIssueInvoice(BookingStatus.CheckedOut));
    }

    [Fact]
    public void LineItem_ShowsRateTimesNights_OrKeepsAnotherStoredTotal()
    {
        var breakdown = Assert.Single(DailyBillDisplay.GetLineItems(Booking(1500m)));
        var stored = Assert.Single(DailyBillDisplay.GetLineItems(Booking(1000m)));
        var noRate = Assert.Single(DailyBillDisplay.GetLineItems(Booking(null, rate: null)));

        // A stored total equal to nights times rate (1500) shows the breakdown in the label; a
        // stored 1000 that does not match gets the plain label, and the night count moves into the
        // detail.
        Assert.Equal(new BillLineItem("ค่าที่พัก (3 คืน × 500 บาท/คืน)", 1500m, "01/03/2024 – 04/03/2024"), breakdown);
        Assert.Equal(new BillLineItem("ค่าที่พักรายวัน", 1000m, "01/03/2024 – 04/03/2024 (3 คืน)"), stored);
        Assert.Equal(0m, noRate.Amount);
    }

    [Fact]
    public void TotalAmount_StoredWins_ThenRateTimesNights_ThenZero()
    {
        Assert.Equal(1000m, DailyBillDisplay.GetTotalAmount(Booking(1000m)));
        // A stored zero is treated like no total, so the 3 × 500 fallback gives 1500; with neither
        // a total nor a rate the result is zero.
        Assert.Equal(1500m, DailyBillDisplay.GetTotalAmount(Booking(0m)));
        Assert.Equal(0m, DailyBillDisplay.GetTotalAmount(Booking(null, rate: null)));
    }
}
