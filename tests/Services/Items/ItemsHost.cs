/*
 * Builds the item, lot, location and inventory services on a fresh in-memory SQLite context,
 * resolving them the way a caller would. The constructor saves one AppSettings row with inventory
 * and lot tracking switched on, and two bare locations. It then builds the provider and asks
 * ILocationService for the unknown location id, so that id is fixed for the host's lifetime. Tests
 * resolve services with Get, add items with Items, and check the first error with Fails. Dispose
 * releases the provider and then the context.
 */
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.AppSetting;
using CYNOTIA.Mgr.Services.Bundles;
using CYNOTIA.Mgr.Services.Clients;
using CYNOTIA.Mgr.Services.Inventories.Core;
using CYNOTIA.Mgr.Services.Inventories.Reporting;
using CYNOTIA.Mgr.Services.InventoryManagement;
using CYNOTIA.Mgr.Services.ItemAliases;
using CYNOTIA.Mgr.Services.ItemBoms;
using CYNOTIA.Mgr.Services.Items.Conversion;
using CYNOTIA.Mgr.Services.Items.Core;
using CYNOTIA.Mgr.Services.Items.Create;
using CYNOTIA.Mgr.Services.Items.Update;
using CYNOTIA.Mgr.Services.Kits;
using CYNOTIA.Mgr.Services.Locations;
using CYNOTIA.Mgr.Services.Lots;
using CYNOTIA.Mgr.Services.Tags;
using ErrorOr;
using Microsoft.Extensions.DependencyInjection;

namespace CYNOTIA.Tests.Services.Items;

/// <summary>The items services as a caller builds them on ManagerContext over SQLite in memory, with the
/// foundation's services; seeds settings (inventory and lot tracking on), UNKNOWN, L1 and L2.</summary>
public sealed class ItemsHost : IDisposable
{
    public ManagerContext Db { get; }
    public ServiceProvider Provider { get; }
    public Location L1 { get; }
    public Location L2 { get; }
    public int UnknownLocationId { get; }

    public ItemsHost()
    {
        Db = TestDb.Create();
        var settings = new AppSettings { TrackInventory = true, TrackLotInventory = true };
        Db.AppSettings.Add(settings);
        // Before the insert, any non-nullable string property still null on the new settings row
        // is set to an empty string. The row then meets the model's required string columns
        // without naming each setting here.
        foreach (var p in Db.Entry(settings).Properties.Where(p => p.Metadata.ClrType == typeof(string) && !p.Metadata.IsNullable && p.CurrentValue == null))
            p.CurrentValue = string.Empty;
        // L1 and L2 are saved with no zone or facility.
        L1 = new Location { Name = "L1", DisplayName = "L1" };
        L2 = new Location { Name = "L2", DisplayName = "L2" };
        Db.Locations.AddRange(L1, L2);
        Db.SaveChanges();

        var services = new ServiceCollection();
        // Lets any registered service that depends on ILogger<T> be constructed.
        services.AddLogging();
        // The single context is shared by every service and by the tests, which read and seed
        // through Db.
        services.AddSingleton(Db);
        services.AddScoped<IAppSettingsService, AppSettingsService>().AddScoped<ILocationService, LocationService>()
            .AddScoped<ITagService, TagService>().AddScoped<IClientService, ClientService>()
            .AddScoped<IItemService, ItemService>().AddScoped<IItemCreateService, ItemCreateService>()
            .AddScoped<IItemUpdateService, ItemUpdateService>().AddScoped<IItemAliasService, ItemAliasService>()
            .AddScoped<IItemBomService, ItemBomService>().AddScoped<IResolveBomService, ResolveBomService>()
            .AddScoped<IItemBundleConversionService, ItemBundleConversionService>()
            .AddScoped<IBundleExpansionService, BundleExpansionService>()
            .AddScoped<IKitExpansionService, KitExpansionService>().AddScoped<ILotService, LotService>()
            .AddScoped<IInventoryService, InventoryService>()
            .AddScoped<IInventoryManagementService, InventoryManagementService>()
            .AddScoped<IInventoryReportingService, InventoryReportingService>()
            .AddScoped<IInventoryAgingReportingService, InventoryAgingReportingService>()
            .AddScoped<IInventoryMovementReportingService, InventoryMovementReportingService>();
        // Services are resolved from the root provider without a scope, so each scoped service
        // acts as a single instance for the host's lifetime.
        Provider = services.BuildServiceProvider();
        // A constructor cannot await, so the call blocks on the result. It runs after the settings
        // and locations are saved.
        UnknownLocationId = Get<ILocationService>().GetUnknownLocationIdAsync().GetAwaiter().GetResult();
    }


    public T Get<T>() where T : notnull => Provider.GetRequiredService<T>();

    /// <summary>
    /// Adds one active item per number in a single save and returns the entities with their
    /// generated Ids, in argument order.
    /// </summary>
    public ItemMaster[] Items(params string[] numbers)
    {
        var items = numbers.Select(n => new ItemMaster { ItemNumber = n, IsActive = true }).ToArray();
        Db.ItemMasters.AddRange(items);
        Db.SaveChanges();
        return items;
    }

    /// <summary>
    /// Awaits the call and asserts on the type of its first error. The overload below asserts on
    /// the error code instead.
    /// </summary>
    public static async Task Fails<T>(ErrorType type, Task<ErrorOr<T>> call) => Assert.Equal(type, (await call).FirstError.Type);
    public static async Task Fails<T>(string code, Task<ErrorOr<T>> call) => Assert.Equal(code, (await call).FirstError.Code);

    public void Dispose()
    {
        // The provider is disposed before the context it was built on.
        Provider.Dispose();
        Db.Dispose();
    }
}
