/*
 * Maps stored audit values to Thai display labels. The category enum and the action string each go
 * through a switch, and anything unmatched falls back to its own text, so new values still show.
 */
using RentApartment.Core.Enums;

namespace RentApartment.Core.Display;

public static class AuditDisplay
{
    /// <summary>
    /// Only Authentication and Operation have labels. Any other category, including an undefined
    /// numeric value, prints as its enum name via ToString.
    /// </summary>
    public static string GetCategoryLabel(AuditLogCategory category) =>
        category switch
        {
            AuditLogCategory.Authentication => "เข้า/ออกระบบ",
            AuditLogCategory.Operation => "การทำงาน",
            _ => category.ToString()
        };

    /// <summary>
    /// Matching is exact and case-sensitive, so "loginsuccess" or an unlisted name such as
    /// "MeterReadingCreate" is returned unchanged. A null action matches only the discard arm and
    /// comes back as null. A new action gets a Thai label only once it has its own arm here.
    /// </summary>
    public static string GetActionLabel(string action) =>
        action switch
        {
            "LoginSuccess" => "เข้าสู่ระบบสำเร็จ",
            "LoginFailed" => "เข้าสู่ระบบไม่สำเร็จ",
            "Logout" => "ออกจากระบบ",
            "RoomCreate" => "เพิ่มห้อง",
            "RoomUpdate" => "แก้ไขห้อง",
            "RoomDelete" => "ลบห้อง",
            "GuestCreate" => "เพิ่มลูกค้า",
            "GuestUpdate" => "แก้ไขลูกค้า",
            "GuestDelete" => "ลบลูกค้า",
            "BookingCreate" => "จองรายวัน",
            "BookingUpdate" => "แก้ไขจอง",
            "BookingCheckIn" => "เช็คอิน",
            "BookingCheckOut" => "เช็คเอาต์",
            "BookingCancel" => "ยกเลิกจอง",
            "BookingDelete" => "ลบจอง",
            "BookingMarkPaid" => "ชำระจองรายวัน",
            "ContractCreate" => "สร้างสัญญา",
            "ContractUpdate" => "แก้ไขสัญญา",
            "ContractEnd" => "ครบสัญญา",
            "ContractTerminate" => "ยกเลิกสัญญา",
            "ContractDelete" => "ลบสัญญา",
            "BillCreate" => "ออกบิล",
            "BillUpdate" => "แก้ไขบิล",
            "BillMarkPaid" => "ชำระบิล",
            "BillCancel" => "ยกเลิกบิล",
            "BillDelete" => "ลบบิล",
            "PropertyProfileUpdate" => "แก้ไขข้อมูลอพาร์ต",
            "PropertyUtilityRatesUpdate" => "แก้ไขอัตราน้ำ/ไฟ",
            "SystemSettingsUpdate" => "แก้ไขตั้งค่าระบบ",
            "UserCreate" => "เพิ่มผู้ใช้",
            "UserUpdate" => "แก้ไขผู้ใช้",
            "UserDelete" => "ลบผู้ใช้",
            _ => action
        };
}
