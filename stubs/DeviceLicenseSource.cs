// STAND-IN for the outside device licence source (IDeviceLicenseSource). The real licence source
// is not part of this code and cannot be reached here, so this stand-in ALWAYS refuses: no licence
// is ever available, whatever the count, key, setting or caller. Device creation through
// IDeviceService therefore stays refused wherever this stand-in is registered.

namespace CYNOTIA.Mgr.Services.Devices
{
    /// <summary>
    /// Stand-in for the outside licence source: always answers that no licence is available.
    /// </summary>
    public sealed class DeviceLicenseSource : IDeviceLicenseSource
    {
        public Task<bool> HasAvailableLicenseAsync(int registeredDeviceCount)
        {
            return Task.FromResult(false);
        }
    }
}
