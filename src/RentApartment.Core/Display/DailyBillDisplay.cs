/*
 * Builds the text and amounts for a daily booking's bill. It picks the guest name, address and
 * company line, the bill number, the title and the payment status, and it works out the line items
 * and the total. Names go through GuestRules, and the address comes from ContractDisplay's
 * formatter. Nights are counted by DailyBookingRules, and the nightly amount is the room's daily
 * rate times the nights. Both the line items and the total read booking.Room, so Room must be
 * loaded.
 */
using RentApartment.Core.Entities;
using RentApartment.Core.Enums;
using RentApartment.Core.Rules;

namespace RentApartment.Core.Display;

public static class DailyBillDisplay
{
    /// <summary>
    /// For a company guest that has a contact person, the contact person's trimmed name is used.
    /// Otherwise the booking's own guest name is used.
    /// </summary>
    public static string FormatGuestName(DailyBooking booking)
    {
        if (booking.Guest?.GuestType == GuestType.Company &&
            !string.IsNullOrWhiteSpace(booking.Guest.ContactPersonName))
            return booking.Guest.ContactPersonName.Trim();

        return GuestRules.FormatNameForBill(booking.GuestName);
    }

    public static string? FormatGuestAddress(Guest? guest)
    {
        if (guest is null)
            return null;

        var addressLine = ContractDisplay.FormatGuestAddress(guest);
        // The "-" that ContractDisplay returns for an empty address becomes null here.
        return addressLine == "-" ? null : addressLine;
    }

    public static string? FormatCompanyNameForBill(Guest? guest)
    {
        if (guest?.GuestType != GuestType.Company)
            return null;

        var displayName = GuestRules.GetDisplayName(guest);
        return string.IsNullOrWhiteSpace(displayName)
            ? null
            : GuestRules.FormatNameForBill(displayName);
    }

    /// <summary>
    /// Zero-pads to six digits, so booking 42 gives D000042. Ids above 999999 simply get longer.
    /// </summary>
    public static string FormatBillNumber(int bookingId) => $"D{bookingId:D6}";

    /// <summary>
    /// A booking with PaidAt set gets a receipt title. Otherwise it gets an invoice title.
    /// </summary>
    public static string GetDocumentTitle(DailyBooking booking) =>
        booking.PaidAt.HasValue ? "ใบเสร็จรับเงิน (รายวัน)" : "ใบแจ้งหนี้ (รายวัน)";

    public static string GetPaymentStatus(DailyBooking booking) =>
        booking.PaidAt.HasValue ? "ชำระแล้ว" : "รอชำระ";

    public static bool CanIssueInvoice(BookingStatus status) =>
        status != BookingStatus.Cancelled;

    /// <summary>
    /// With a rate of 500 and 3 nights, a missing or matching total of 1500 gives the detailed rate
    /// description and an amount of 1500. A stored total of 1200 keeps the generic description,
    /// with the night count added to the period.
    /// </summary>
    public static IReadOnlyList<BillLineItem> GetLineItems(DailyBooking booking)
    {
        var nights = DailyBookingRules.CountNights(booking.CheckInDate, booking.CheckOutDate);
        var amount = booking.TotalAmount ?? 0m;
        var description = "ค่าที่พักรายวัน";
        var period = $"{FormatStayPeriod(booking.CheckInDate, booking.CheckOutDate)} ({nights} คืน)";

        if (booking.Room.DailyRate is > 0 && nights > 0)
        {
            var expected = booking.Room.DailyRate.Value * nights;
            if (amount == 0m || amount == expected)
            {
                description = $"ค่าที่พัก ({nights} คืน × {booking.Room.DailyRate:N0} บาท/คืน)";
                period = FormatStayPeriod(booking.CheckInDate, booking.CheckOutDate);
                amount = expected;
            }
        }

        // An amount of zero or less is shown as a single line of zero.
        if (amount <= 0m)
            return [new BillLineItem(description, 0m, period)];

        return [new BillLineItem(description, amount, period)];
    }

    public static decimal GetTotalAmount(DailyBooking booking)
    {
        // A positive stored total wins. Otherwise the total falls back to rate times nights, and
        // then to zero.
        if (booking.TotalAmount is > 0m)
            return booking.TotalAmount.Value;

        var nights = DailyBookingRules.CountNights(booking.CheckInDate, booking.CheckOutDate);
        if (booking.Room.DailyRate is > 0m && nights > 0)
            return booking.Room.DailyRate.Value * nights;

        return 0m;
    }

    public static string FormatStayPeriod(DateOnly checkIn, DateOnly checkOut)
    {
        return $"{checkIn:dd/MM/yyyy} – {checkOut:dd/MM/yyyy}";
    }
}
