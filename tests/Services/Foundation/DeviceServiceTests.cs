/*
 * Checks IDeviceService on CallerHost: refused creation, the order of request checks, and the
 * listing, configuration and deletion of devices. Rows are seeded directly, since creation is
 * refused for want of a licence.
 */
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Devices;
using Microsoft.EntityFrameworkCore;
using static CYNOTIA.Tests.Services.Foundation.CallerHost;
using static ErrorOr.ErrorType;

#pragma warning disable CS0618 // Queue and PrintStation are legacy tables

namespace CYNOTIA.Tests.Services.Foundation;

/// <summary>
/// J15 devices: IDeviceService. The licence stand-in always refuses, so creation is only seen
/// refused. GetStandardDevicesQuery reads the DeviceView SQL view (SQL Server only): not run here.
/// </summary>
public class DeviceServiceTests
{
    [Fact]
    public async Task Creation_refused_without_licence()
    {
        using var host = new CallerHost();
        var devices = host.Get<IDeviceService>();

        Assert.False(await devices.HasAvailableLicensesAsync());
        var created = await devices.CreateAsync(new Device { Name = "SCANNER-1" });
        Assert.Equal((Conflict, "No device license is available."), (created.FirstError.Type, created.FirstError.Description));
        // A temporary device is refused the same way, and no device row was written.
        Assert.Equal(Conflict, Err(await devices.CreateTempAsync(1, 0)));
        Assert.False(await host.Db.Devices.AnyAsync());

        // The request is checked before the licence.
        host.Seed(new Device { Name = "SCANNER-1" });
        Assert.Equal(Validation, Err(await devices.CreateAsync(new Device { Name = " " })));
        // The duplicate name is matched against the seeded SCANNER-1, and only the message is
        // checked.
        Assert.Contains("already exists", (await devices.CreateAsync(new Device { Name = "SCANNER-1" })).FirstError.Description);
        // Zero as the first argument fails validation before any licence check.
        Assert.Equal(Validation, Err(await devices.CreateTempAsync(0, 0)));
    }

    [Fact]
    public async Task Devices_listed_configured_deleted_into_placeholder()
    {
        using var host = new CallerHost();
        var (placeholder, scanner, station) = (new Device { Name = "DELETED_DEVICE" }, new Device { Name = "SCANNER-1" }, new PrintStation { Name = "PS1" });
        // Seeds a placeholder named DELETED_DEVICE, a registered scanner, a print station, and a
        // temporary device with code ABC expiring a day ahead.
        host.Seed(placeholder, scanner, station, new Device { Name = "TEMP-ABC", TempCode = "ABC", TempExpiration = DateTime.UtcNow.AddDays(1) });
        // Seeded in a second call so that scanner.Id already holds its saved key.
        host.Seed(new Queue { DeviceId = scanner.Id });
        var devices = host.Get<IDeviceService>();

        // Only the scanner counts as registered: the placeholder and the temporary device are left
        // out of the list and out of the count of 1.
        Assert.Equal(["SCANNER-1"], (await devices.GetRegisteredDevicesAsync()).Select(d => d.Name));
        Assert.Equal(1, await devices.GetRegisteredDeviceCountAsync());
        Assert.Equal(["ABC"], (await devices.GetTempDevicesAsync()).Select(d => d.TempCode));
        Assert.Equal(placeholder.Id, await devices.GetDeletedDeviceIdAsync());

        Assert.False((await devices.SetMacAddressAsync(scanner.Id, "AA:BB")).IsError);
        Assert.False((await devices.SetPrintStationAsync(scanner.Id, station.Id)).IsError);
        Assert.Equal(NotFound, Err(await devices.SetPrintStationAsync(scanner.Id, 999)));
        var stored = await host.Db.Devices.AsNoTracking().SingleAsync(d => d.Id == scanner.Id);
        Assert.Equal(("AA:BB", station.Id), (stored.MacAddress, stored.PrintStationId));

        // The placeholder itself cannot be deleted.
        Assert.Equal(Conflict, Err(await devices.DeleteAsync(placeholder.Id)));
        Assert.False((await devices.DeleteAsync(scanner.Id)).IsError);
        Assert.False(await host.Db.Devices.AnyAsync(d => d.Id == scanner.Id));
        // Deleting the scanner moved its queue record onto the placeholder.
        Assert.Equal(placeholder.Id, (await host.Db.QueueRecords.AsNoTracking().SingleAsync()).DeviceId);
    }
}
