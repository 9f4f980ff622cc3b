/*
 * Declares water and electricity meter reading operations per room and billing period, given as a
 * year and a month. It covers listing with an optional filter, lookup by id or by room and period,
 * and a suggested previous reading. It also lists the rooms that can be metered and can save,
 * upsert, bulk sync or delete readings.
 */
using RentApartment.Core.Entities;
using RentApartment.Core.Models;

namespace RentApartment.Data.Services;

public interface IMeterReadingService
{
    Task<IReadOnlyList<MeterReading>> GetAllAsync(MeterListFilter? filter = null, CancellationToken cancellationToken = default);
    Task<MeterReading?> GetByIdAsync(int id, CancellationToken cancellationToken = default);
    Task<MeterReading?> GetByRoomPeriodAsync(int roomId, int year, int month, CancellationToken cancellationToken = default);

    /// <summary>ค่าก่อนหน้า: คำนวณจากรูปเดิมหรือ Meter เดือนก่อน</summary>
    Task<MeterReadingSuggestion?> GetSuggestedPreviousAsync(int roomId, int year, int month, CancellationToken cancellationToken = default);

    Task<IReadOnlyList<Room>> GetMeterableRoomsAsync(CancellationToken cancellationToken = default);

    Task<(bool Success, string Message)> SaveAsync(MeterReading reading, CancellationToken cancellationToken = default);

    /// <summary>
    /// Both current readings are required. Previous readings and notes are optional and default to
    /// null. Saved is nullable and should be checked before use.
    /// </summary>
    Task<(bool Success, string Message, MeterReading? Saved)> UpsertAsync(
        int roomId,
        int year,
        int month,
        decimal waterCurrentReading,
        decimal electricCurrentReading,
        decimal? waterPreviousReading = null,
        decimal? electricPreviousReading = null,
        string? notes = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Applies a list of items to one year and month. It returns a list of MeterSyncResult instead
    /// of a single success flag.
    /// </summary>
    Task<IReadOnlyList<MeterSyncResult>> SyncAsync(
        int year,
        int month,
        IReadOnlyList<MeterSyncItem> items,
        CancellationToken cancellationToken = default);

    Task<(bool Success, string Message)> DeleteAsync(int id, CancellationToken cancellationToken = default);
}
