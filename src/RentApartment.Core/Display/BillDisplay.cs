/*
 * Turns a monthly bill and its guest data into the text a printed invoice or receipt needs. That
 * text is the bill and period codes, a title picked by bill status, and an ordered list of charge
 * lines. Optional pieces (print time, customer ID number, meter note) return null when a print
 * setting or missing data says to leave them off, so callers must check for null before printing.
 */
using RentApartment.Core.Entities;
using RentApartment.Core.Enums;
using RentApartment.Core.Models;
using RentApartment.Core.Rules;

namespace RentApartment.Core.Display;

/// <summary>
/// รหัสแสดงผลบิล + รายการบรรทัดในเอกสารพิมพ์ (EN entity/code, TH print)
/// </summary>
public static class BillDisplay
{
    /// <summary>
    /// Reads the name through the bill's monthly contract, so that navigation must be loaded.
    /// </summary>
    public static string FormatTenantName(MonthlyBill bill) =>
        GuestRules.FormatNameForBill(bill.MonthlyContract.TenantName);

    /// <summary>
    /// Example: billId 42 for March 2024 gives B202403-00042; ids above 99999 just widen the last
    /// part.
    /// </summary>
    public static string FormatBillNumber(int billId, int year, int month) =>
        $"B{year}{month:00}-{billId:D5}";

    public static string FormatPeriod(int year, int month) =>
        $"{month:00}/{year}";

    /// <summary>
    /// Adding 543 gives the Thai Buddhist Era year, so month 3 of 2024 prints the Thai month name,
    /// then 2567 (03/2024).
    /// </summary>
    public static string FormatPeriodThai(int year, int month) =>
        $"{GetThaiMonthName(month)} {year + 543} ({month:00}/{year})";

    /// <summary>หัวข้อใบแจ้งหนี้ / ใบเสร็จ ตามสถานะบิล</summary>
    public static string GetDocumentTitle(BillStatus status) => status switch
    {
        BillStatus.Paid => "ใบเสร็จรับเงิน",
        BillStatus.Cancelled => "ใบแจ้งหนี้ (ยกเลิก)",
        _ => "ใบแจ้งหนี้",
    };

    /// <summary>รายการบรรทัดในเอกสาร — ค่าเช่าห้องแสดงเสมอ รายการอื่นที่ยอดเป็นศูนย์ไม่แสดง</summary>
    public static IReadOnlyList<BillLineItem> GetLineItems(MonthlyBill bill)
    {
        // Rent is added first and unconditionally, so the list is never empty, even when rent is
        // zero.
        var items = new List<BillLineItem>
        {
            new("ค่าเช่าห้อง", bill.RentAmount),
        };

        if (bill.CommonAreaAmount > 0)
            items.Add(new BillLineItem("ค่าส่วนกลาง", bill.CommonAreaAmount));

        if (bill.ParkingAmount > 0)
            items.Add(new BillLineItem("ค่าจอดรถ", bill.ParkingAmount));

        if (bill.GarbageAmount > 0)
            items.Add(new BillLineItem("ค่าขยะ", bill.GarbageAmount));

        if (bill.OtherMonthlyAmount > 0)
        {
            // A blank or whitespace description falls back to the fixed label; otherwise the
            // trimmed text is used.
            var label = string.IsNullOrWhiteSpace(bill.OtherMonthlyDescription)
                ? "ค่าอื่น ๆ (รายเดือน)"
                : bill.OtherMonthlyDescription.Trim();
            items.Add(new BillLineItem(label, bill.OtherMonthlyAmount));
        }

        if (bill.WaterAmount > 0)
            items.Add(new BillLineItem("ค่าน้ำประปา", bill.WaterAmount));

        if (bill.ElectricAmount > 0)
            items.Add(new BillLineItem("ค่าไฟฟ้า", bill.ElectricAmount));

        // OtherAmount is nullable; this pattern is false for null, so .Value below is read only
        // when it holds a positive number.
        if (bill.OtherAmount is > 0)
        {
            var label = string.IsNullOrWhiteSpace(bill.OtherDescription)
                ? "รายการอื่น ๆ"
                : bill.OtherDescription.Trim();
            items.Add(new BillLineItem(label, bill.OtherAmount.Value));
        }

        return items;
    }

    /// <summary>วันที่—เวลาที่สั่งพิมพ์ — ใส่เมื่อ rule เปิด; null = ไม่แสดง</summary>
    public static string? FormatPrintTimestamp(BillPrintSettings settings, bool isDailyBill)
    {
        // Daily and monthly bills each have their own setting, and turning either one off hides
        // the time for that kind.
        if (isDailyBill && !settings.ShowPrintTimeOnDailyBill)
            return null;
        if (!isDailyBill && !settings.ShowPrintTimeOnMonthlyBill)
            return null;

        // Uses the local clock at call time, so reprinting the same bill shows a new time.
        return DateTime.Now.ToString("dd/MM/yyyy HH:mm");
    }

    /// <summary>เลขตัวตนผู้ชำระ (ลูกค้า) บนเอกสาร — null = ไม่แสดง</summary>
    public static string? FormatCustomerTaxId(Guest? guest, BillPrintSettings settings)
    {
        if (guest is null)
            return null;

        // Companies show their tax id and everyone else their national id, each behind its own
        // setting; a blank id also gives null.
        if (guest.GuestType == GuestType.Company)
        {
            if (!settings.ShowCompanyCustomerTaxIdOnBill || string.IsNullOrWhiteSpace(guest.TaxId))
                return null;
            return guest.TaxId!.Trim();
        }

        if (!settings.ShowIndividualCustomerTaxIdOnBill || string.IsNullOrWhiteSpace(guest.NationalId))
            return null;
        return guest.NationalId!.Trim();
    }

    /// <summary>ป้ายชื่อ เช่น เลขบัตรประชาชน / เลขประจำตัวผู้เสียภาษี</summary>
    public static string GetCustomerTaxIdLabel(Guest? guest) =>
        guest?.GuestType == GuestType.Company
            ? "เลขประจำตัวผู้เสียภาษี"
            : "เลขบัตรประชาชน";

    /// <summary>
    /// บรรทัดหมายเหตุมิเตอร์ (หน่วย + อัตรา) แยกจากบรรทัด ค่าไฟฟ้า/ค่าน้ำ — null = ไม่แสดง
    /// </summary>
    public static string? FormatMeterDetail(
        string utilityLabel,
        decimal? previous,
        decimal? current,
        decimal? units,
        decimal unitRate)
    {
        // Units are passed in, not computed from the readings. Example: 120, 150, 30 and rate 4.5
        // give 120 → 150 = 30 หน่วย × 4.50 บาท.
        if (previous is null || current is null || units is null)
            return null;
        return $"{utilityLabel}: {previous:N0} → {current:N0} = {units:N0} หน่วย × {unitRate:N2} บาท";
    }

    /// <summary>
    /// Months outside 1 to 12 fall back to the two-digit number instead of throwing.
    /// </summary>
    private static string GetThaiMonthName(int month) => month switch
    {
        1 => "มกราคม",
        2 => "กุมภาพันธ์",
        3 => "มีนาคม",
        4 => "เมษายน",
        5 => "พฤษภาคม",
        6 => "มิถุนายน",
        7 => "กรกฎาคม",
        8 => "สิงหาคม",
        9 => "กันยายน",
        10 => "ตุลาคม",
        11 => "พฤศจิกายน",
        12 => "ธันวาคม",
        _ => month.ToString("00"),
    };
}
