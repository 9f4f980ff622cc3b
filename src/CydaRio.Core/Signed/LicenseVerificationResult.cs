/*
 * Holds the outcome of a license check and is built through two factories. Invalid sets only the
 * kind and message, while Valid also fills the product, license type and date fields, which are
 * kept as text.
 */
namespace CydaRio.Core.Signed;

public sealed class LicenseVerificationResult
{
    public bool IsValid { get; init; }
    public LicenseKind Kind { get; init; }
    public string? ProductId { get; init; }
    public string? ProductDisplayName { get; init; }
    public string? LicenseType { get; init; }
    /// <summary>
    /// Signed results carry the yyyy-MM-dd text taken from the key payload, and legacy results
    /// leave both dates null.
    /// </summary>
    public string? ExpiryDate { get; init; }
    public string? IssuedAt { get; init; }
    public string? Message { get; init; }

    public static LicenseVerificationResult Invalid(LicenseKind kind, string message)
    {
        return new LicenseVerificationResult
        {
            IsValid = false,
            Kind = kind,
            Message = message
        };
    }

    /// <summary>
    /// productDisplayName cannot be null while productId can, which lets the legacy multi-match
    /// case report a joined name with no ID.
    /// </summary>
    public static LicenseVerificationResult Valid(
        LicenseKind kind,
        string? productId,
        string productDisplayName,
        string? licenseType,
        string? expiryDate,
        string? issuedAt,
        string message)
    {
        return new LicenseVerificationResult
        {
            IsValid = true,
            Kind = kind,
            ProductId = productId,
            ProductDisplayName = productDisplayName,
            LicenseType = licenseType,
            ExpiryDate = expiryDate,
            IssuedAt = issuedAt,
            Message = message
        };
    }
}
