using System.Security.Cryptography;
using System.Text;
using RentApartment.Core.Licensing;

namespace RentApartment.Data.Services;

/// <summary>
/// Machine id as 16 upper-case hex digits: the first 8 bytes of SHA-256 over the machine name, so
/// it stays the same on every call on one machine.
/// </summary>
public sealed class MachineIdProvider : IMachineIdProvider
{
    public Task<string> GetMachineIdAsync(CancellationToken cancellationToken = default)
    {
        var hash = SHA256.HashData(Encoding.UTF8.GetBytes(Environment.MachineName));
        return Task.FromResult(Convert.ToHexString(hash, 0, 8));
    }
}
