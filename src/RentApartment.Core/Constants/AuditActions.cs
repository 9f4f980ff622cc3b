/*
 * Audit action names, each set by nameof so that the stored string equals the constant's
 * identifier. Renaming a member therefore also changes the string it produces. The constants are
 * grouped by subject: sign-in, rooms, guests, daily bookings, contracts, bills, settings and
 * users.
 */
namespace RentApartment.Core.Constants;

public static class AuditActions
{
    /// <summary>
    /// Sign-in and sign-out events. Failed logins get their own action, separate from successful
    /// ones.
    /// </summary>
    public const string LoginSuccess = nameof(LoginSuccess);
    public const string LoginFailed = nameof(LoginFailed);
    public const string Logout = nameof(Logout);

    public const string RoomCreate = nameof(RoomCreate);
    public const string RoomUpdate = nameof(RoomUpdate);
    public const string RoomDelete = nameof(RoomDelete);

    public const string GuestCreate = nameof(GuestCreate);
    public const string GuestUpdate = nameof(GuestUpdate);
    public const string GuestDelete = nameof(GuestDelete);

    /// <summary>
    /// Daily booking actions cover the whole stay: creation and edits, check-in and check-out,
    /// cancellation, deletion, and recording payment.
    /// </summary>
    public const string BookingCreate = nameof(BookingCreate);
    public const string BookingUpdate = nameof(BookingUpdate);
    public const string BookingCheckIn = nameof(BookingCheckIn);
    public const string BookingCheckOut = nameof(BookingCheckOut);
    public const string BookingCancel = nameof(BookingCancel);
    public const string BookingDelete = nameof(BookingDelete);
    public const string BookingMarkPaid = nameof(BookingMarkPaid);

    /// <summary>
    /// Ending a contract and terminating it are logged as different actions.
    /// </summary>
    public const string ContractCreate = nameof(ContractCreate);
    public const string ContractUpdate = nameof(ContractUpdate);
    public const string ContractEnd = nameof(ContractEnd);
    public const string ContractTerminate = nameof(ContractTerminate);
    public const string ContractDelete = nameof(ContractDelete);

    public const string BillCreate = nameof(BillCreate);
    public const string BillUpdate = nameof(BillUpdate);
    public const string BillMarkPaid = nameof(BillMarkPaid);
    public const string BillCancel = nameof(BillCancel);
    public const string BillDelete = nameof(BillDelete);

    /// <summary>
    /// Property-level settings and system-wide settings are recorded as separate actions.
    /// </summary>
    public const string PropertyProfileUpdate = nameof(PropertyProfileUpdate);
    public const string PropertyUtilityRatesUpdate = nameof(PropertyUtilityRatesUpdate);
    public const string SystemSettingsUpdate = nameof(SystemSettingsUpdate);

    public const string UserCreate = nameof(UserCreate);
    public const string UserUpdate = nameof(UserUpdate);
    public const string UserDelete = nameof(UserDelete);
}
