/*
 * Builds the legacy order, batch, cell pick, item, location and user services on a fresh in-memory
 * SQLite context and shares that context as a singleton. The constructor saves an AppSettings row
 * with inventory tracking on. It then registers either the host-defined allocation service or a
 * strategy type the caller passes. Tests seed through Items, OrdersAsync and User, and resolve
 * services with Get from the root provider. Dispose releases the provider before the context.
 */
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.AppSetting;
using CYNOTIA.Mgr.Services.ItemAliases;
using CYNOTIA.Mgr.Services.Locations;
using CYNOTIA.Mgr.Services.Users;
using CYNOTIA.Mgr.Services.ZZZLegacy;
using Microsoft.Extensions.DependencyInjection;

#pragma warning disable CS0618

namespace CYNOTIA.Tests.Services.Legacy;

/// <summary>The legacy (ZZZLegacy) services as a caller builds them on ManagerContext over SQLite in
/// memory; seeds the app settings row.</summary>
public sealed class LegacyHost : IDisposable
{
    public ManagerContext Db { get; }
    public ServiceProvider Provider { get; }

    /// <summary>
    /// A non-null allocation must be a concrete type implementing ILegacyAllocationService. It
    /// replaces the host-defined strategy.
    /// </summary>
    public LegacyHost(Type? allocation = null)
    {
        Db = TestDb.Create();
        var settings = new AppSettings { TrackInventory = true };
        Db.AppSettings.Add(settings);
        // Any required string property left null on the settings row is set to empty before the
        // insert, so the row meets the model's non-nullable columns.
        foreach (var p in Db.Entry(settings).Properties.Where(p => p.Metadata.ClrType == typeof(string) && !p.Metadata.IsNullable && p.CurrentValue == null))
            p.CurrentValue = string.Empty;
        Db.SaveChanges();

        var services = new ServiceCollection();
        // Lets any registered service that depends on ILogger<T> be constructed.
        services.AddLogging();
        services.AddSingleton(Db);
        services.AddScoped<IAppSettingsService, AppSettingsService>().AddScoped<ILocationService, LocationService>()
            .AddScoped<ILegacyLocationService, LegacyLocationService>().AddScoped<ILegacyZoneService, LegacyZoneService>()
            .AddScoped<IUserService, UserService>().AddScoped<ILegacyOrderService, LegacyOrderService>()
            .AddScoped<ILegacyOrderDetailService, LegacyOrderDetailService>()
            .AddScoped<ILegacyNewBatchService, LegacyNewBatchService>().AddScoped<ILegacyBatchService, LegacyBatchService>()
            .AddScoped<ILegacyCellPickService, LegacyCellPickService>()
            .AddScoped<IItemAliasService, ItemAliasService>().AddScoped<ILegacyItemService, LegacyItemService>();
        if (allocation is null) services.AddScoped<ILegacyAllocationService, LegacyAllocationHostDefinedService>();
        else services.AddScoped(typeof(ILegacyAllocationService), allocation);
        Provider = services.BuildServiceProvider();
    }

    public ItemMaster[] Items(params string[] numbers)
    {
        var items = numbers.Select(n => new ItemMaster { ItemNumber = n, IsActive = true }).ToArray();
        Db.ItemMasters.AddRange(items);
        Db.SaveChanges();
        return items;
    }

    /// <summary>Orders with one line each of the given item, through the legacy import.</summary>
    public async Task<int[]> OrdersAsync(string item, params string[] numbers)
    {
        // Orders are imported one at a time, and each import must succeed before the next is
        // tried.
        foreach (var n in numbers)
        {
            var r = await Get<ILegacyOrderService>().ImportAsync(new() { OrderNumber = n, OrderLines = [new() { ItemNumber = item, Quantity = 1 }] });
            Assert.False(r.IsError);
        }
        // Ids are returned by Id ascending, not in the order of the numbers argument. Any existing
        // order with one of these numbers would be included as well.
        return Db.OrderHeaders.Where(o => numbers.Contains(o.OrderNumber)).OrderBy(o => o.Id).Select(o => o.Id).ToArray();
    }

    /// <summary>
    /// Adds and saves a user named "picker" unless another name is given, returning it with its
    /// generated Id.
    /// </summary>
    public User User(string name = "picker")
    {
        var user = new User { UserName = name };
        Db.Users.Add(user);
        Db.SaveChanges();
        return user;
    }

    public T Get<T>() where T : notnull => Provider.GetRequiredService<T>();

    public void Dispose()
    {
        Provider.Dispose();
        Db.Dispose();
    }
}
