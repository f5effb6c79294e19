/*
 * Registers standard devices and time-limited temp devices, sets a device's MAC address and print
 * station, and deletes devices by handing their rows to a placeholder device. Standard devices are
 * those RegisteredDevices selects: no TempCode, and not named DELETED_DEVICE. Their count feeds
 * HasAvailableLicensesAsync, which applies the app settings' device limit first and then asks
 * IDeviceLicenseSource. Both create methods call it after their own checks and before adding a
 * row. DeleteAsync looks up the placeholder through GetDeletedDeviceIdAsync, reassigns the
 * referencing rows with bulk updates and removes the device, all in one transaction.
 */
using System.Security.Cryptography;
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Models.SqlViews;
using CYNOTIA.Mgr.Services.AppSetting;

#pragma warning disable CS0618 // Queue and PrintStation are obsolete but still stored.

namespace CYNOTIA.Mgr.Services.Devices
{
    /// <summary>
    /// Default implementation of IDeviceService. Standard devices have no TempCode; temp devices
    /// carry a TempCode and a TempExpiration. The placeholder DELETED_DEVICE takes over the work of
    /// deleted devices. Licences come from the outside licence source (IDeviceLicenseSource), and
    /// the app settings' device limit, when set, caps the standard devices further.
    /// </summary>
    public class DeviceService : IDeviceService
    {
        /// <summary>
        /// Reserved name of the placeholder device. CreateAsync refuses it in any letter case,
        /// RegisteredDevices and GetStandardDevicesQuery leave it out, and DeleteAsync will not
        /// delete it.
        /// </summary>
        private const string DeletedDeviceName = "DELETED_DEVICE";
        /// <summary>
        /// The alphabet temp codes are drawn from. Its 32 characters over TempCodeLength positions
        /// give 32^6 = 1,073,741,824 possible codes.
        /// </summary>
        private const string TempCodeChars = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
        private const int TempCodeLength = 6;

        private readonly ManagerContext _db;
        private readonly IAppSettingsService _appSettingsService;
        private readonly IDeviceLicenseSource _licenseSource;

        public DeviceService(ManagerContext db, IAppSettingsService appSettingsService, IDeviceLicenseSource licenseSource)
        {
            _db = db;
            _appSettingsService = appSettingsService;
            _licenseSource = licenseSource;
        }

        /// <summary>
        /// 0 when no DELETED_DEVICE is stored.
        /// </summary>
        public async Task<int> GetDeletedDeviceIdAsync()
        {
            // Projecting to int? turns "no row" into null rather than a default int, so the ?? 0
            // below supplies the documented 0 when the placeholder is missing.
            return await _db.Devices
                .Where(d => d.Name == DeletedDeviceName)
                .Select(d => d.Id)
                .OfType<int?>()
                .FirstOrDefaultAsync()
                .ConfigureAwait(false) ?? 0;
        }

        public async Task<bool> HasAvailableLicensesAsync()
        {
            // Temp devices and the placeholder are not in this count, so the same number is passed
            // to the licence source whether a standard or a temp device is being created.
            int registered = await GetRegisteredDeviceCountAsync().ConfigureAwait(false);

            var settings = await _appSettingsService.GetSettingsAsync().ConfigureAwait(false);

            // A null settings object, or HasDeviceLimit false, skips the local cap. For example,
            // with DeviceLimit 10, 10 registered devices returns false without asking the licence
            // source, while 9 goes on to the source.
            if (settings is { HasDeviceLimit: true } && registered >= settings.DeviceLimit)
            {
                return false;
            }

            // The local limit can only narrow what the licence source allows; when it passes, the
            // source's answer decides.
            return await _licenseSource.HasAvailableLicenseAsync(registered).ConfigureAwait(false);
        }

        public async Task<int> GetRegisteredDeviceCountAsync()
        {
            return await RegisteredDevices().CountAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Reads the DeviceView SQL view (standard devices only), so it runs where the view exists.
        /// </summary>
        public IQueryable<DeviceViewItem> GetStandardDevicesQuery()
        {
            // Uses the same filter as RegisteredDevices but reads the view, untracked. The query
            // is returned unexecuted, so callers can add filters, paging or ordering before it
            // runs.
            return _db.DeviceViewItems
                .AsNoTracking()
                .Where(d => d.TempCode == null && d.Name != DeletedDeviceName);
        }

        public async Task<IReadOnlyList<Device>> GetRegisteredDevicesAsync()
        {
            return await RegisteredDevices()
                .AsNoTracking()
                .OrderBy(d => d.Name)
                .ToListAsync()
                .ConfigureAwait(false);
        }

        public async Task<IReadOnlyList<Device>> GetTempDevicesAsync()
        {
            // Ordered by TempExpiration, so the temp device that expires first comes first.
            return await _db.Devices
                .AsNoTracking()
                .Where(d => d.TempCode != null)
                .OrderBy(d => d.TempExpiration)
                .ToListAsync()
                .ConfigureAwait(false);
        }

        /// <summary>
        /// The device is checked first (a name, not taken, not a temp device), then a licence is
        /// asked for; the device is stored only when one is available.
        /// </summary>
        public async Task<ErrorOr<Device>> CreateAsync(Device device)
        {
            // The checks run in this order, and the first failure is returned. Only a request that
            // passes all of them reaches the licence source.
            if (device == null)
            {
                return Error.Validation("General.Validation", "Device can't be null.");
            }

            if (string.IsNullOrWhiteSpace(device.Name))
            {
                return Error.Validation("General.Validation", "Device name can't be blank.");
            }

            // The reserved name is matched ignoring case, so "deleted_device" is refused as well.
            if (device.Name.Equals(DeletedDeviceName, StringComparison.OrdinalIgnoreCase))
            {
                return Error.Conflict("General.Conflict", "Device name is reserved and cannot be used.");
            }

            if (device.TempCode != null)
            {
                return Error.Validation("General.Validation", "A standard device can't have a temp code.");
            }

            // The name is checked against every stored device, temp devices and the placeholder
            // included, using the database's comparison of Name.
            if (await _db.Devices.AnyAsync(d => d.Name == device.Name).ConfigureAwait(false))
            {
                return Error.Conflict("General.Conflict", $"A device already exists with the name '{device.Name}'.");
            }

            if (!await HasAvailableLicensesAsync().ConfigureAwait(false))
            {
                return NoLicenseError();
            }

            // No Id is assigned here; whatever SaveChangesAsync fills in is on the returned
            // device.
            _db.Devices.Add(device);
            await _db.SaveChangesAsync().ConfigureAwait(false);

            return device;
        }

        /// <summary>
        /// The expiry is now plus the days and hours given; it must lie in the future. A licence is
        /// asked for before the device is stored.
        /// </summary>
        public async Task<ErrorOr<Device>> CreateTempAsync(int daysToExpiration, int hoursToExpiration)
        {
            // Both parts must be non-negative and not both zero. (0, 5) is accepted and expires in
            // five hours; (0, 0) and (-1, 30) are rejected.
            if (daysToExpiration < 0 || hoursToExpiration < 0 || daysToExpiration + hoursToExpiration == 0)
            {
                return Error.Validation("General.Validation", "A temp device must expire a positive number of days and hours from now.");
            }

            if (!await HasAvailableLicensesAsync().ConfigureAwait(false))
            {
                return NoLicenseError();
            }

            string tempCode;
            // Draws codes with the cryptographic random generator until one matches no stored
            // TempCode. Each draw costs one database query.
            do
            {
                tempCode = RandomNumberGenerator.GetString(TempCodeChars, TempCodeLength);
            }
            while (await _db.Devices.AnyAsync(d => d.TempCode == tempCode).ConfigureAwait(false));

            // The name is built from the code, so code K7M2QX gives the name TEMP-K7M2QX. The
            // expiry is measured from the current UTC time.
            var device = new Device
            {
                Name = $"TEMP-{tempCode}",
                TempCode = tempCode,
                TempExpiration = DateTime.UtcNow.AddDays(daysToExpiration).AddHours(hoursToExpiration),
            };

            _db.Devices.Add(device);
            await _db.SaveChangesAsync().ConfigureAwait(false);

            return device;
        }

        public async Task<ErrorOr<Success>> SetMacAddressAsync(int deviceId, string macAddr)
        {
            // The device is loaded tracked, so the property changes below are written by
            // SaveChangesAsync. The MAC address is stored as given.
            var device = await _db.Devices.FirstOrDefaultAsync(d => d.Id == deviceId).ConfigureAwait(false);

            if (device == null)
            {
                return Error.NotFound("General.NotFound", "Could not find device.");
            }

            device.MacAddress = macAddr;
            device.UpdatedDateTime = DateTime.UtcNow;

            await _db.SaveChangesAsync().ConfigureAwait(false);

            return Result.Success;
        }

        /// <summary>
        /// The device and the print station must exist. The stored print station carries no
        /// device types, so no type check can be made here.
        /// </summary>
        public async Task<ErrorOr<Success>> SetPrintStationAsync(int deviceId, int printStationId)
        {
            var device = await _db.Devices.FirstOrDefaultAsync(d => d.Id == deviceId).ConfigureAwait(false);

            if (device == null)
            {
                return Error.NotFound("General.NotFound", "Could not find device.");
            }

            // Only the print station's existence is checked before it is linked.
            if (!await _db.PrintStations.AnyAsync(ps => ps.Id == printStationId).ConfigureAwait(false))
            {
                return Error.NotFound("General.NotFound", "Could not find print station.");
            }

            device.PrintStationId = printStationId;
            device.UpdatedDateTime = DateTime.UtcNow;

            await _db.SaveChangesAsync().ConfigureAwait(false);

            return Result.Success;
        }

        /// <summary>
        /// The model keeps no licence, reserve, activity or configuration rows and no soft-delete
        /// flag: the device's print stations are cleared, every row that names the device (cycle
        /// count tasks, queue jobs, work queue tasks and the work history) is handed to
        /// DELETED_DEVICE (cleared when none is stored), and the device row is removed, in one
        /// transaction. DELETED_DEVICE itself can't be deleted.
        /// </summary>
        public async Task<ErrorOr<Success>> DeleteAsync(int deviceId)
        {
            var device = await _db.Devices.FirstOrDefaultAsync(d => d.Id == deviceId).ConfigureAwait(false);

            if (device == null)
            {
                return Error.NotFound("General.NotFound", "Could not find device.");
            }

            if (device.Name == DeletedDeviceName)
            {
                return Error.Conflict("General.Conflict", "Cannot delete this device.");
            }

            int deletedId = await GetDeletedDeviceIdAsync().ConfigureAwait(false);
            // With no placeholder stored, the id is 0 and the target becomes null, so the bulk
            // updates below unlink the rows instead of reassigning them.
            int? target = deletedId == 0 ? null : deletedId;

            // ExecuteUpdateAsync writes to the database at once and bypasses the change tracker.
            // The transaction makes those updates commit together with the removal. If any step
            // throws, disposal without a commit rolls all of them back.
            await using var transaction = await _db.Database.BeginTransactionAsync().ConfigureAwait(false);

            // Each statement moves one table's DeviceId from this device to the target. They run
            // before the removal, so the rows listed here no longer point at the device when its
            // row is deleted.
            await _db.CycleCountTasks.Where(x => x.DeviceId == deviceId).ExecuteUpdateAsync(s => s.SetProperty(x => x.DeviceId, target)).ConfigureAwait(false);
            await _db.QueueRecords.Where(x => x.DeviceId == deviceId).ExecuteUpdateAsync(s => s.SetProperty(x => x.DeviceId, target)).ConfigureAwait(false);
            await _db.WorkQueueTasks.Where(x => x.DeviceId == deviceId).ExecuteUpdateAsync(s => s.SetProperty(x => x.DeviceId, target)).ConfigureAwait(false);
            await _db.ReplenishmentTasks.Where(x => x.DeviceId == deviceId).ExecuteUpdateAsync(s => s.SetProperty(x => x.DeviceId, target)).ConfigureAwait(false);
            await _db.Batches.Where(x => x.DeviceId == deviceId).ExecuteUpdateAsync(s => s.SetProperty(x => x.DeviceId, target)).ConfigureAwait(false);
            await _db.PickTicketBatches.Where(x => x.DeviceId == deviceId).ExecuteUpdateAsync(s => s.SetProperty(x => x.DeviceId, target)).ConfigureAwait(false);
            await _db.AssemblyConsolidationLines.Where(x => x.DeviceId == deviceId).ExecuteUpdateAsync(s => s.SetProperty(x => x.DeviceId, target)).ConfigureAwait(false);
            await _db.FulfillableConsolidationLines.Where(x => x.DeviceId == deviceId).ExecuteUpdateAsync(s => s.SetProperty(x => x.DeviceId, target)).ConfigureAwait(false);
            await _db.PickTicketConsolidationLines.Where(x => x.DeviceId == deviceId).ExecuteUpdateAsync(s => s.SetProperty(x => x.DeviceId, target)).ConfigureAwait(false);
            await _db.PickTicketLines.Where(x => x.DeviceId == deviceId).ExecuteUpdateAsync(s => s.SetProperty(x => x.DeviceId, target)).ConfigureAwait(false);
            await _db.OrderDetails.Where(x => x.DeviceId == deviceId).ExecuteUpdateAsync(s => s.SetProperty(x => x.DeviceId, target)).ConfigureAwait(false);
            await _db.Picks.Where(x => x.DeviceId == deviceId).ExecuteUpdateAsync(s => s.SetProperty(x => x.DeviceId, target)).ConfigureAwait(false);
            await _db.Packs.Where(x => x.DeviceId == deviceId).ExecuteUpdateAsync(s => s.SetProperty(x => x.DeviceId, target)).ConfigureAwait(false);
            await _db.PoDetailReceipts.Where(x => x.DeviceId == deviceId).ExecuteUpdateAsync(s => s.SetProperty(x => x.DeviceId, target)).ConfigureAwait(false);
            await _db.PoHeaders.Where(x => x.DeviceId == deviceId).ExecuteUpdateAsync(s => s.SetProperty(x => x.DeviceId, target)).ConfigureAwait(false);

            // Both print-station links are cleared on the tracked entity, and the removal goes out
            // in the same SaveChangesAsync.
            device.PrintStationId = null;
            device.NewPrintStationId = null;
            _db.Devices.Remove(device);
            await _db.SaveChangesAsync().ConfigureAwait(false);

            // Without this commit, disposing the transaction would undo the reassignments and the
            // removal.
            await transaction.CommitAsync().ConfigureAwait(false);

            return Result.Success;
        }

        /// <summary>
        /// A single filter shared by the count and the list, so the licence check and the device
        /// list agree on what counts as a standard device.
        /// </summary>
        private IQueryable<Device> RegisteredDevices()
        {
            return _db.Devices.Where(d => d.TempCode == null && d.Name != DeletedDeviceName);
        }

        private static Error NoLicenseError()
        {
            return Error.Conflict("General.Conflict", "No device license is available.");
        }
    }
}
