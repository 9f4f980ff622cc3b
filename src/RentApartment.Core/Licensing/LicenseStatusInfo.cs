/*
 * Read-only licence snapshot filled through init properties. AllowsWrite and GetBannerMessage
 * derive UI behaviour from Status and DaysLeft.
 */
namespace RentApartment.Core.Licensing;

public sealed class LicenseStatusInfo
{
    public LicenseStatus Status { get; init; }

    public int DaysLeft { get; init; }

    public string? LicenseKind { get; init; }

    public string? LicenseType { get; init; }

    public string? ExpiryDate { get; init; }

    /// <summary>โหมดปกติ (ทดลองหรืออนุญาต) — เขียนข้อมูลได้</summary>
    public bool AllowsWrite => Status is LicenseStatus.Trial or LicenseStatus.Licensed;

    /// <summary>
    /// Trial with 5 days shows the countdown. Trial with 0 or fewer days, and Licensed, both get an
    /// empty string, yet AllowsWrite stays true for them.
    /// </summary>
    public string GetBannerMessage() =>
        Status switch
        {
            LicenseStatus.Trial when DaysLeft > 0 =>
                $"โหมดทดลอง — เหลือ {DaysLeft} วัน (หลังหมดจะดูอย่างเดียว)",
            LicenseStatus.Expired => "หมดระยะทดลองใช้งาน — ดูข้อมูลได้อย่างเดียว กรุณาลงทะเบียน",
            _ => string.Empty
        };
}
