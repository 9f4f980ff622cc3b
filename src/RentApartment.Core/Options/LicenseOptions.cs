namespace RentApartment.Core.Options;

public sealed class LicenseOptions
{
    public const string SectionName = "License";

    /// <summary>
    /// รหัสแอป
    /// </summary>
    public string AppSecret { get; set; } = "<APP_SECRET>";

    /// <summary>
    /// This is the trial length in days, used when no license is present.
    /// </summary>
    public int TrialDays { get; set; } = 15;
    public string ProductDisplayName { get; set; } = "RentApartment";

    /// <summary>
    /// PEM ของ license_signed_public_*.pem (ข้อความ -----BEGIN PUBLIC KEY-----)
    /// </summary>
    public string? SignedPublicKeyPem { get; set; }

    /// <summary>
    /// path ไฟล์ PEM (ถ้าไม่ใส่ PEM ในไฟล์นี้)
    /// </summary>
    public string? SignedPublicKeyPath { get; set; }
}
