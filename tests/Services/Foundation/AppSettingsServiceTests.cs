using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.AppSetting;
using ErrorOr;

#pragma warning disable CS0618 // the transition flags are obsolete settings

namespace CYNOTIA.Tests.Services.Foundation;

/// <summary>J9 app settings: IAppSettingsService.</summary>
public class AppSettingsServiceTests
{
    [Fact]
    public async Task Settings_are_read_and_updated_keeping_licensing_and_transition_flags_unless_allowed()
    {
        using var host = new CallerHost();
        host.Seed(new AppSettings { TimeZone = "Etc/UTC", DeviceLimit = 5, HasDeviceLimit = true });
        var service = host.Get<IAppSettingsService>();

        var settings = await service.GetSettingsAsync();
        Assert.Equal(15, settings.ReportPageSize);
        settings.ReportPageSize = 40;
        settings.DeviceLimit = 50;
        settings.PerformOrderOperationsFrom = TabletAppType.CynotiaFulfillment;

        Assert.False((await service.UpdateAsync(settings)).IsError);
        var stored = service.GetSettings();
        Assert.Equal(40, stored.ReportPageSize);
        Assert.Equal(5, stored.DeviceLimit);
        Assert.Equal(TabletAppType.WmsFusion, stored.PerformOrderOperationsFrom);
        Assert.Equal(settings.Uid, stored.Uid);

        Assert.False((await service.UpdateAsync(settings, restricted: false, allowTransitionFlags: true)).IsError);
        stored = await service.GetSettingsAsync();
        Assert.Equal(50, stored.DeviceLimit);
        Assert.Equal(TabletAppType.CynotiaFulfillment, stored.PerformOrderOperationsFrom);
    }

    [Fact]
    public async Task Missing_settings_read_as_null_and_refuse_updates()
    {
        using var host = new CallerHost();
        var service = host.Get<IAppSettingsService>();

        Assert.Null(await service.GetSettingsAsync());
        Assert.Null(service.GetSettings());
        Assert.Equal(ErrorType.NotFound, (await service.UpdateAsync(new AppSettings { TimeZone = "x" })).FirstError.Type);
        Assert.Equal(ErrorType.Validation, (await service.UpdateAsync(null!)).FirstError.Type);
    }
}
