using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Devices;
using ErrorOr;
using Microsoft.EntityFrameworkCore;

#pragma warning disable CS0618 // Queue and PrintStation are obsolete legacy rows

namespace CYNOTIA.Tests.Services.Foundation;

/// <summary>
/// J15 devices: IDeviceService. Registration stays behind the licence check, and the licence
/// source here is the stand-in that always refuses, so creation is only ever seen refused.
/// GetStandardDevicesQuery reads the DeviceView SQL view, which exists only on SQL Server: it is
/// not run on SQLite.
/// </summary>
public class DeviceServiceTests
{
    [Fact]
    public async Task Device_creation_is_refused_without_a_licence()
    {
        using var host = new CallerHost();
        var devices = host.Get<IDeviceService>();

        Assert.False(await devices.HasAvailableLicensesAsync());

        var created = await devices.CreateAsync(new Device { Name = "SCANNER-1" });
        Assert.Equal(ErrorType.Conflict, created.FirstError.Type);
        Assert.Contains("license", created.FirstError.Description);

        var temp = await devices.CreateTempAsync(1, 0);
        Assert.Equal(ErrorType.Conflict, temp.FirstError.Type);

        Assert.Empty(await host.Db.Devices.ToListAsync());
    }

    [Fact]
    public async Task The_request_is_checked_before_the_licence()
    {
        using var host = new CallerHost();
        host.Seed(new Device { Name = "SCANNER-1" });
        var devices = host.Get<IDeviceService>();

        Assert.Equal(ErrorType.Validation, (await devices.CreateAsync(new Device { Name = " " })).FirstError.Type);
        Assert.Contains("reserved", (await devices.CreateAsync(new Device { Name = "DELETED_DEVICE" })).FirstError.Description);
        Assert.Contains("already exists", (await devices.CreateAsync(new Device { Name = "SCANNER-1" })).FirstError.Description);
        Assert.Equal(ErrorType.Validation, (await devices.CreateTempAsync(0, 0)).FirstError.Type);
        Assert.Equal(ErrorType.Validation, (await devices.CreateTempAsync(-1, 5)).FirstError.Type);
    }

    [Fact]
    public async Task Registered_devices_are_listed_configured_and_deleted_into_the_placeholder()
    {
        using var host = new CallerHost();
        var placeholder = new Device { Name = "DELETED_DEVICE" };
        var scanner = new Device { Name = "SCANNER-1" };
        var temp = new Device { Name = "TEMP-ABC", TempCode = "ABC", TempExpiration = DateTime.UtcNow.AddDays(1) };
        var station = new PrintStation { Name = "PS1" };
        host.Seed(placeholder, scanner, temp, station);
        host.Seed(new Queue { DeviceId = scanner.Id, RecordDateTime = DateTime.UtcNow, ModifiedDateTime = DateTime.UtcNow });
        var devices = host.Get<IDeviceService>();

        Assert.Equal(["SCANNER-1"], (await devices.GetRegisteredDevicesAsync()).Select(d => d.Name));
        Assert.Equal(1, await devices.GetRegisteredDeviceCountAsync());
        Assert.Equal(["ABC"], (await devices.GetTempDevicesAsync()).Select(d => d.TempCode));
        Assert.Equal(placeholder.Id, await devices.GetDeletedDeviceIdAsync());

        Assert.False((await devices.SetMacAddressAsync(scanner.Id, "00:11:22:33:44:55")).IsError);
        Assert.False((await devices.SetPrintStationAsync(scanner.Id, station.Id)).IsError);
        Assert.Equal(ErrorType.NotFound, (await devices.SetPrintStationAsync(scanner.Id, 999)).FirstError.Type);
        Assert.Equal(ErrorType.NotFound, (await devices.SetMacAddressAsync(999, "x")).FirstError.Type);
        var stored = await host.Db.Devices.AsNoTracking().SingleAsync(d => d.Id == scanner.Id);
        Assert.Equal(("00:11:22:33:44:55", station.Id), (stored.MacAddress, stored.PrintStationId));

        Assert.Equal(ErrorType.Conflict, (await devices.DeleteAsync(placeholder.Id)).FirstError.Type);
        Assert.Equal(ErrorType.NotFound, (await devices.DeleteAsync(999)).FirstError.Type);
        Assert.False((await devices.DeleteAsync(scanner.Id)).IsError);
        Assert.False(await host.Db.Devices.AnyAsync(d => d.Id == scanner.Id));
        Assert.Equal(placeholder.Id, (await host.Db.QueueRecords.AsNoTracking().SingleAsync()).DeviceId);
    }
}
