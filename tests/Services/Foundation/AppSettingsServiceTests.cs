/*
 * Checks reading and updating the single AppSettings row through IAppSettingsService on
 * CallerHost.
 */
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.AppSetting;
using static CYNOTIA.Tests.Services.Foundation.CallerHost;
using static ErrorOr.ErrorType;

#pragma warning disable CS0618 // the transition flags are obsolete settings

namespace CYNOTIA.Tests.Services.Foundation;

/// <summary>J9 app settings: IAppSettingsService.</summary>
public class AppSettingsServiceTests
{
    [Fact]
    public async Task Update_keeps_licensing_and_transition_flags_unless_allowed()
    {
        using var host = new CallerHost();
        host.Seed(new AppSettings { TimeZone = "Etc/UTC", DeviceLimit = 5, HasDeviceLimit = true });
        var service = host.Get<IAppSettingsService>();

        var settings = await service.GetSettingsAsync();
        // The seed set no page size, yet 15 is read.
        Assert.Equal(15, settings.ReportPageSize);
        (settings.ReportPageSize, settings.DeviceLimit, settings.PerformOrderOperationsFrom) = (40, 50, TabletAppType.CynotiaFulfillment);

        Assert.False((await service.UpdateAsync(settings)).IsError);
        var stored = service.GetSettings();
        // With the default flags the page size is saved, but the device limit keeps the seeded 5,
        // PerformOrderOperationsFrom stays WmsFusion and Uid is unchanged.
        Assert.Equal((40, 5, TabletAppType.WmsFusion, settings.Uid), (stored.ReportPageSize, stored.DeviceLimit, stored.PerformOrderOperationsFrom, stored.Uid));

        // Passing restricted false lets the device limit through, and allowTransitionFlags true
        // lets the transition flag through.
        Assert.False((await service.UpdateAsync(settings, restricted: false, allowTransitionFlags: true)).IsError);
        stored = await service.GetSettingsAsync();
        Assert.Equal((50, TabletAppType.CynotiaFulfillment), (stored.DeviceLimit, stored.PerformOrderOperationsFrom));
    }

    [Fact]
    public async Task Missing_settings_read_null_and_refuse_updates()
    {
        using var host = new CallerHost();
        var service = host.Get<IAppSettingsService>();
        Assert.Null(await service.GetSettingsAsync());
        Assert.Null(service.GetSettings());
        // With no row stored an update is NotFound, and a null settings object is Validation.
        Assert.Equal(NotFound, Err(await service.UpdateAsync(new AppSettings { TimeZone = "x" })));
        Assert.Equal(Validation, Err(await service.UpdateAsync(null!)));
    }
}
