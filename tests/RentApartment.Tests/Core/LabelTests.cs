/*
 * Checks the display helpers that map contracts, enums, roles and audit entries to Thai text.
 * Known values get fixed labels. An enum value outside its set falls back to its number as text,
 * and an unknown role or action string is returned as given.
 */
using RentApartment.Core.Display;
using RentApartment.Core.Entities;
using RentApartment.Core.Enums;

namespace RentApartment.Tests.Core;

public sealed class ContractDisplayTests
{
    [Fact]
    public void KnownValuesGetThaiText_MissingOnesFallBack()
    {
        // This company has no AddressLine or Province, so the expected address is its District and
        // PostalCode joined by a space.
        var company = new Guest { GuestType = GuestType.Company, TaxId = "0105", NationalId = "1100", District = "เมือง", PostalCode = "50000" };

        // Contract numbers pad the id to five digits after C.
        Assert.Equal("C00042", ContractDisplay.FormatContractNumber(42));
        Assert.Equal("05/03/2024", ContractDisplay.FormatEndDate(new DateOnly(2024, 3, 5)));
        Assert.Equal("ไม่ระบุวันสิ้นสุด", ContractDisplay.FormatEndDate(null));
        Assert.Equal("กำลังเช่า", ContractDisplay.GetStatusLabel(ContractStatus.Active));
        Assert.Equal("เมือง 50000", ContractDisplay.FormatGuestAddress(company));
        // A null guest gives a dash for the address but null for the tax id.
        Assert.Equal("-", ContractDisplay.FormatGuestAddress(null));
        Assert.Equal("0105", ContractDisplay.FormatGuestTaxId(company));
        Assert.Null(ContractDisplay.FormatGuestTaxId(null));
    }
}

public sealed class EnumLabelsTests
{
    [Fact]
    public void KnownValuesGetThaiLabels_UnknownFallBackToTheName()
    {
        Assert.Equal("ทำความสะอาด", EnumLabels.GetRoomStatus(RoomStatus.Cleaning));
        Assert.Equal("รายวัน + รายเดือน", EnumLabels.GetRentalMode(RentalMode.Both));
        Assert.Equal("จองแล้ว", EnumLabels.GetBookingStatus(BookingStatus.Reserved));
        Assert.Equal("นิติบุคคล", EnumLabels.GetGuestType(GuestType.Company));
        Assert.Equal("สาขา", EnumLabels.GetCompanyBranchType(CompanyBranchType.Branch));
        Assert.Equal("อื่นๆ", EnumLabels.GetVehicleType(VehicleType.Other));
        Assert.Equal("ครบสัญญา", EnumLabels.GetContractStatus(ContractStatus.Ended));
        Assert.Equal("ชำระแล้ว", EnumLabels.GetBillStatus(BillStatus.Paid));
        // Casting an undefined number to the enum shows the fallback, which is the value's own
        // digits.
        Assert.Equal("42", EnumLabels.GetRoomStatus((RoomStatus)42));
        Assert.Equal("9", EnumLabels.GetBillStatus((BillStatus)9));
    }
}

public sealed class RoleLabelsTests
{
    [Fact]
    public void KnownRolesGetThaiLabels_OthersAreReturnedUnchanged()
    {
        Assert.Equal("เจ้าของ", RoleLabels.GetRole("Owner"));
        Assert.Equal("ผู้ดูแลระบบ", RoleLabels.GetRole("Admin"));
        // A role name with no label is returned unchanged.
        Assert.Equal("Auditor", RoleLabels.GetRole("Auditor"));
    }
}

public sealed class AuditDisplayTests
{
    [Fact]
    public void KnownCategoriesAndActionsGetThaiLabels_UnknownFallBack()
    {
        Assert.Equal("เข้า/ออกระบบ", AuditDisplay.GetCategoryLabel(AuditLogCategory.Authentication));
        Assert.Equal("7", AuditDisplay.GetCategoryLabel((AuditLogCategory)7));
        Assert.Equal("ชำระบิล", AuditDisplay.GetActionLabel("BillMarkPaid"));
        // Action lookup is case-sensitive: the lower-case spelling finds no label and comes back
        // unchanged.
        Assert.Equal("billmarkpaid", AuditDisplay.GetActionLabel("billmarkpaid"));
    }
}
