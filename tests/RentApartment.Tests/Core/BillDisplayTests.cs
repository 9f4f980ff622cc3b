/*
 * Exercises the static BillDisplay formatter, which turns a MonthlyBill, its contract and its
 * guest into printable text: bill numbers, periods, tenant names, titles that follow BillStatus,
 * line items, the customer tax-id line and meter strings. FormatPrintTimestamp reads the current
 * clock, so its test checks only the shape of the result.
 */
using RentApartment.Core.Display;
using RentApartment.Core.Entities;
using RentApartment.Core.Enums;
using RentApartment.Core.Models;

namespace RentApartment.Tests.Core;

public sealed class BillDisplayTests
{
    /// <summary>
    /// Each guest has both a TaxId and a NationalId, padded with spaces, so the assertions show
    /// which one the guest type picks and that it is trimmed.
    /// </summary>
    private static readonly Guest Company = new() { GuestType = GuestType.Company, TaxId = " 0105551234567 ", NationalId = "1100" };
    private static readonly Guest Person = new() { GuestType = GuestType.Individual, NationalId = " 1101700012345 ", TaxId = "0105" };

    [Fact]
    public void NumbersPeriodsAndTitles()
    {
        var bill = new MonthlyBill { MonthlyContract = new MonthlyContract { TenantName = "  สมชาย   ใจดี " } };

        // The sequence is padded to five digits after B, year and two-digit month, and a longer
        // number is kept whole: 42 becomes 00042, while 123456 stays six digits.
        Assert.Equal("B202403-00042", BillDisplay.FormatBillNumber(42, 2024, 3));
        Assert.Equal("B202403-123456", BillDisplay.FormatBillNumber(123456, 2024, 3));
        Assert.Equal("03/2024", BillDisplay.FormatPeriod(2024, 3));
        // The Thai form adds 543 to the year, so 2024 becomes 2567 and 2025 becomes 2568, and the
        // numeric period follows in brackets.
        Assert.Equal("มีนาคม 2567 (03/2024)", BillDisplay.FormatPeriodThai(2024, 3));
        Assert.Equal("ธันวาคม 2568 (12/2025)", BillDisplay.FormatPeriodThai(2025, 12));
        Assert.Equal("สมชาย ใจดี", BillDisplay.FormatTenantName(bill));
        Assert.Equal("ใบเสร็จรับเงิน", BillDisplay.GetDocumentTitle(BillStatus.Paid));
        Assert.Equal("ใบแจ้งหนี้ (ยกเลิก)", BillDisplay.GetDocumentTitle(BillStatus.Cancelled));
        Assert.Equal("ใบแจ้งหนี้", BillDisplay.GetDocumentTitle(BillStatus.Pending));
    }

    [Fact]
    public void LineItems_RentAlways_ZeroLinesLeftOut_DescriptionsTrimmedOrDefault()
    {
        var bill = new MonthlyBill
        {
            RentAmount = 0m, ParkingAmount = 300m, OtherMonthlyAmount = 50m, OtherMonthlyDescription = "  ",
            ElectricAmount = 400m, OtherAmount = 80m, OtherDescription = " ค่าซ่อมก๊อก ",
        };

        var items = BillDisplay.GetLineItems(bill);

        // Rent is listed even at zero, a blank OtherMonthlyDescription falls back to the default
        // monthly label, OtherDescription is trimmed, and charges left at their default, such as
        // water, do not appear.
        Assert.Equal(
            [("ค่าเช่าห้อง", 0m), ("ค่าจอดรถ", 300m), ("ค่าอื่น ๆ (รายเดือน)", 50m), ("ค่าไฟฟ้า", 400m), ("ค่าซ่อมก๊อก", 80m)],
            items.Select(i => (i.Label, i.Amount)));
        // With OtherAmount null and every other charge at its default, only the rent line remains.
        Assert.Single(BillDisplay.GetLineItems(new MonthlyBill { RentAmount = 3000m, OtherAmount = null }));
    }

    [Fact]
    public void CustomerTaxId_ByGuestTypeAndSettings()
    {
        var showAll = new BillPrintSettings { ShowIndividualCustomerTaxIdOnBill = true };
        var hideCompany = new BillPrintSettings { ShowCompanyCustomerTaxIdOnBill = false };

        // By default a company's TaxId is shown and an individual's NationalId is hidden; each
        // guest type has its own setting to change that.
        Assert.Equal("0105551234567", BillDisplay.FormatCustomerTaxId(Company, BillPrintSettings.Default));
        Assert.Null(BillDisplay.FormatCustomerTaxId(Company, hideCompany));
        Assert.Null(BillDisplay.FormatCustomerTaxId(Person, BillPrintSettings.Default));
        Assert.Equal("1101700012345", BillDisplay.FormatCustomerTaxId(Person, showAll));
        Assert.Null(BillDisplay.FormatCustomerTaxId(new Guest { GuestType = GuestType.Individual, NationalId = " " }, showAll));
        Assert.Null(BillDisplay.FormatCustomerTaxId(null, showAll));
        Assert.Equal("เลขประจำตัวผู้เสียภาษี", BillDisplay.GetCustomerTaxIdLabel(Company));
        Assert.Equal("เลขบัตรประชาชน", BillDisplay.GetCustomerTaxIdLabel(null));
    }

    [Fact]
    public void MeterDetailAndPrintTime()
    {
        var noMonthlyTime = new BillPrintSettings { ShowPrintTimeOnMonthlyBill = false };

        // Readings get thousands separators, the rate gets two decimals, and a null current
        // reading gives null instead of a partial line.
        Assert.Equal("ไฟ: 1,300 → 1,450 = 150 หน่วย × 8.00 บาท", BillDisplay.FormatMeterDetail("ไฟ", 1300m, 1450m, 150m, 8m));
        Assert.Null(BillDisplay.FormatMeterDetail("น้ำ", 100m, null, 12m, 18m));
        Assert.Null(BillDisplay.FormatPrintTimestamp(noMonthlyTime, isDailyBill: false));
        Assert.Matches(@"^\d{2}/\d{2}/\d{4} \d{2}:\d{2}$", BillDisplay.FormatPrintTimestamp(noMonthlyTime, isDailyBill: true));
    }
}
