namespace CYNOTIA.Mgr.Services.Devices
{
    /// <summary>
    /// The device licence source, outside this code: DeviceService asks it whether one more device
    /// may be registered before it creates one.
    /// </summary>
    public interface IDeviceLicenseSource
    {
        /// <summary>
        /// True when a licence is free for one more device, given how many standard devices are
        /// registered now.
        /// </summary>
        Task<bool> HasAvailableLicenseAsync(int registeredDeviceCount);
    }
}
