/*
 * Maps each domain enum to its Thai display label with switch expressions. Any value with no case,
 * such as an integer cast to the enum type or the zero default of a 1-based enum, falls back to
 * the enum's ToString. That fallback prints the member name, or the number if no member matches.
 */
using RentApartment.Core.Enums;

namespace RentApartment.Core.Display;

public static class EnumLabels
{
    public static string GetRoomStatus(RoomStatus status) => status switch
    {
        RoomStatus.Available => "ว่าง",
        RoomStatus.Occupied => "มีผู้พัก",
        RoomStatus.Reserved => "จองแล้ว",
        RoomStatus.Maintenance => "ซ่อมบำรุง",
        RoomStatus.Cleaning => "ทำความสะอาด",
        _ => status.ToString(),
    };

    /// <summary>
    /// Both is shown as the daily and monthly labels joined with a plus sign.
    /// </summary>
    public static string GetRentalMode(RentalMode mode) => mode switch
    {
        RentalMode.DailyOnly => "รายวัน",
        RentalMode.MonthlyOnly => "รายเดือน",
        RentalMode.Both => "รายวัน + รายเดือน",
        _ => mode.ToString(),
    };

    public static string GetBookingStatus(BookingStatus status) => status switch
    {
        BookingStatus.Reserved => "จองแล้ว",
        BookingStatus.CheckedIn => "เช็คอินแล้ว",
        BookingStatus.CheckedOut => "เช็คเอาต์แล้ว",
        BookingStatus.Cancelled => "ยกเลิก",
        _ => status.ToString(),
    };

    /// <summary>
    /// A Company guest is labelled as a juristic person, not as a company.
    /// </summary>
    public static string GetGuestType(GuestType type) => type switch
    {
        GuestType.Individual => "บุคคล",
        GuestType.Company => "นิติบุคคล",
        _ => type.ToString(),
    };

    public static string GetCompanyBranchType(CompanyBranchType type) => type switch
    {
        CompanyBranchType.HeadOffice => "สำนักงานใหญ่",
        CompanyBranchType.Branch => "สาขา",
        _ => type.ToString(),
    };

    /// <summary>
    /// Other is value 99, but it is matched by name here, so the gap in numbering does not matter.
    /// </summary>
    public static string GetVehicleType(VehicleType type) => type switch
    {
        VehicleType.Car => "รถยนต์",
        VehicleType.Motorcycle => "มอเตอร์ไซค์",
        VehicleType.Pickup => "รถกระบะ",
        VehicleType.Van => "รถตู้",
        VehicleType.Truck => "รถบรรทุก",
        VehicleType.Other => "อื่นๆ",
        _ => type.ToString(),
    };

    /// <summary>
    /// The label for Terminated is the same word used for cancelled bookings and bills, so labels
    /// cannot be mapped back to a single status.
    /// </summary>
    public static string GetContractStatus(ContractStatus status) => status switch
    {
        ContractStatus.Active => "กำลังเช่า",
        ContractStatus.Ended => "ครบสัญญา",
        ContractStatus.Terminated => "ยกเลิก",
        _ => status.ToString(),
    };

    /// <summary>
    /// The Pending and Paid labels are the same strings that DailyBillDisplay.GetPaymentStatus
    /// returns.
    /// </summary>
    public static string GetBillStatus(BillStatus status) => status switch
    {
        BillStatus.Pending => "รอชำระ",
        BillStatus.Paid => "ชำระแล้ว",
        BillStatus.Cancelled => "ยกเลิก",
        _ => status.ToString(),
    };
}
