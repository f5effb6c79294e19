using ErrorOr;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Models.SqlViews;

namespace CYNOTIA.Mgr.Services.Devices
{
    /// <summary>
    /// Device registration, licensing and soft deletion. Deleting a device reassigns its cycle
    /// counts and binding pool jobs to the deleted-device id.
    /// </summary>
    public interface IDeviceService
    {
        /// <summary>
        /// Id of the placeholder device that work is reassigned to when a device is deleted.
        /// </summary>
        Task<int> GetDeletedDeviceIdAsync();
        /// <summary>
        /// Create calls validate a license first; this reports whether one is free.
        /// </summary>
        Task<bool> HasAvailableLicensesAsync();
        Task<int> GetRegisteredDeviceCountAsync();

        /// <summary>
        /// Returns an unexecuted query so callers can compose filtering and paging before it runs.
        /// </summary>
        IQueryable<DeviceViewItem> GetStandardDevicesQuery();
        Task<IReadOnlyList<Device>> GetRegisteredDevicesAsync();
        /// <summary>
        /// Temp devices are created from an expiry given in days plus hours; deleting one
        /// soft-deletes its reserve record instead of a license.
        /// </summary>
        Task<IReadOnlyList<Device>> GetTempDevicesAsync();

        /// <summary>
        /// Creates a new standard registered device, after validating the
        /// device can be created and has a valid license.
        /// </summary>
        /// <param name="device">The <see cref="Device"/> to create.</param>
        Task<ErrorOr<Device>> CreateAsync(Device device);

        /// <summary>
        /// Creates a new temp-reserve device, after validating the device can be created
        /// and has a valid license.
        /// </summary>
        Task<ErrorOr<Device>> CreateTempAsync(int daysToExpiration, int hoursToExpiration);

        /// <summary>
        /// Sets the MAC address of the given device.
        /// </summary>
        /// <param name="deviceId">Id of the device to update.</param>
        /// <param name="macAddr">The MAC address to assign to the device.</param>
        Task<ErrorOr<Success>> SetMacAddressAsync(int deviceId, string macAddr);

        /// <summary>
        /// Sets the print station of the given device, after validating the device exists,<br/>
        /// the print station exists, and the device is a valid type based of the recallable<br/>
        /// types of the print station.
        /// </summary>
        /// <param name="deviceId">Id of the device to update.</param>
        /// <param name="printStationId">Id of the print station to assigin to the device.</param>
        Task<ErrorOr<Success>> SetPrintStationAsync(int deviceId, int printStationId);

        /// <summary>
        /// Deletes the given device, after validating the device exists.<br/>
        /// Removes the print station association.<br/>
        /// Sets cycle counts and binding pool jobs assigned to the device to
        /// the deleted device.<br/>
        /// If the device is temporary, the reserve record is soft-deleted;<br/>
        /// If not, the backing license is soft-deleted.<br/>
        /// Finally, the device is soft-deleted, along with its activities and configuration.
        /// </summary>
        /// <param name="deviceId">Id of the device to delete.</param>
        Task<ErrorOr<Success>> DeleteAsync(int deviceId);
    }
}
