/*
 * Declares guest management. Guests can be listed in full or only the active ones, and active
 * guests can be searched. It fetches one guest or their history summary, and it can create guests,
 * including walk-ins, update them, deactivate them or delete them.
 */
using RentApartment.Core.Entities;
using RentApartment.Core.Models;

namespace RentApartment.Data.Services;

public interface IGuestService
{
    Task<IReadOnlyList<Guest>> GetAllAsync(CancellationToken cancellationToken = default);

    /// <summary>ลูกค้าที่ยัง active — ใช้สำหรับ dropdown เลือกผู้เช่า</summary>
    Task<IReadOnlyList<Guest>> GetActiveAsync(CancellationToken cancellationToken = default);

    /// <summary>ค้นหาลูกค้า active ด้วย LIKE บนชื่อ/เบอร์โทร/เลขบัตร สำหรับ autocomplete</summary>
    Task<IReadOnlyList<Guest>> SearchActiveAsync(string query, int maxResults = 20, CancellationToken cancellationToken = default);

    Task<Guest?> GetByIdAsync(int id, CancellationToken cancellationToken = default);
    Task<(bool Success, string Message)> CreateAsync(Guest guest, CancellationToken cancellationToken = default);
    Task<(bool Success, string Message)> CreateWalkInAsync(Guest guest, CancellationToken cancellationToken = default);
    Task<(bool Success, string Message)> UpdateAsync(Guest guest, CancellationToken cancellationToken = default);
    /// <summary>
    /// The summary is nullable, so callers must handle getting none back.
    /// </summary>
    Task<GuestHistorySummary?> GetHistoryAsync(int guestId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Deactivation is separate from deletion. By the summaries above, only active guests appear in
    /// GetActiveAsync and SearchActiveAsync.
    /// </summary>
    Task<(bool Success, string Message)> DeactivateAsync(int id, CancellationToken cancellationToken = default);
    Task<(bool Success, string Message)> DeleteAsync(int id, CancellationToken cancellationToken = default);
}
