/*
 * Asynchronous licensing operations: reading the status, getting the machine id, checking whether
 * the app is licensed, activating a key, starting a trial, and checking whether a trial has
 * started. Activation and trial start return a success flag paired with a message.
 */
namespace RentApartment.Core.Licensing;

public interface ILicenseService
{
    Task<LicenseStatusInfo> GetStatusAsync(CancellationToken cancellationToken = default);
    Task<string> GetMachineIdAsync(CancellationToken cancellationToken = default);
    Task<bool> IsLicensedAsync(CancellationToken cancellationToken = default);
    Task<(bool Success, string Message)> ActivateKeyAsync(string licenseKey, CancellationToken cancellationToken = default);
    Task<(bool Success, string Message)> StartTrialAsync(CancellationToken cancellationToken = default);
    Task<bool> IsTrialStartedAsync(CancellationToken cancellationToken = default);
}
