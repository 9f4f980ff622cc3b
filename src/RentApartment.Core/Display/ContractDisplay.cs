/*
 * Formats contract and guest data as display strings, such as contract codes, dates, status
 * labels, a one-line address and the guest's identity number.
 */
using RentApartment.Core.Entities;
using RentApartment.Core.Enums;

namespace RentApartment.Core.Display;

public static class ContractDisplay
{
    /// <summary>รหัสสัญญาสำหรับแสดงผล เช่น C00001</summary>
    public static string FormatContractNumber(int contractId) => $"C{contractId:D5}";

    /// <summary>รูปแบบ dd/MM/yyyy</summary>
    public static string FormatDate(DateOnly date) => date.ToString("dd/MM/yyyy");

    /// <summary>วันสิ้นสุดหรือข้อความแทนเมื่อว่าง</summary>
    public static string FormatEndDate(DateOnly? endDate) =>
        endDate.HasValue ? FormatDate(endDate.Value) : "ไม่ระบุวันสิ้นสุด";

    /// <summary>สถานะภาษาไทย — ค่า = EN / UI = TH</summary>
    public static string GetStatusLabel(ContractStatus status) => EnumLabels.GetContractStatus(status);

    /// <summary>ที่อยู่แถวเดียว สำหรับเอกสาร</summary>
    public static string FormatGuestAddress(Guest? guest)
    {
        if (guest is null)
            return "-";

        // Blank parts are dropped so no extra spaces appear. The rest keep the order address line,
        // sub-district, district, province, postal code.
        var parts = new[] { guest.AddressLine, guest.SubDistrict, guest.District, guest.Province, guest.PostalCode }
            .Where(p => !string.IsNullOrWhiteSpace(p));

        var line = string.Join(" ", parts);
        // If every part was blank, a dash is shown, the same as for a null guest.
        return string.IsNullOrWhiteSpace(line) ? "-" : line;
    }

    /// <summary>เลขตัวตน — นิติบุคคลใช้เลขผู้เสียภาษี / อื่น ๆ ใช้บัตรประชาชน</summary>
    public static string? FormatGuestTaxId(Guest? guest) =>
        guest?.GuestType == GuestType.Company ? guest.TaxId : guest?.NationalId;
}
