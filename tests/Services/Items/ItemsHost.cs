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
using CYNOTIA.Mgr.Services.Locations.Models;
using CYNOTIA.Mgr.Services.Lots;
using CYNOTIA.Mgr.Services.Tags;
using CYNOTIA.Mgr.Services.Tags.Models;
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace CYNOTIA.Tests.Services.Items;

/// <summary>
/// The items services as a caller builds them, on ManagerContext over SQLite in memory. Seeds an
/// "UNKNOWN" location and two plain locations, L1 and L2.
/// The app settings, location and tag services belong to the foundation area, whose
/// implementations are not on this branch yet: the three small classes below stand in for them
/// until AppSettingsService, LocationService and TagService land, and only in these tests.
/// </summary>
public sealed class ItemsHost : IDisposable
{
    public ManagerContext Db { get; }
    public ServiceProvider Provider { get; }
    public AppSettings Settings { get; } = new() { TrackInventory = true, TrackLotInventory = true };
    public Location L1 { get; }
    public Location L2 { get; }

    public ItemsHost()
    {
        Db = TestDb.Create();
        Db.Locations.Add(new Location { Name = "UNKNOWN", DisplayName = "UNKNOWN" });
        L1 = new Location { Name = "L1", DisplayName = "L1" };
        L2 = new Location { Name = "L2", DisplayName = "L2" };
        Db.Locations.AddRange(L1, L2);
        Db.SaveChanges();

        var services = new ServiceCollection();
        services.AddLogging();
        services.AddSingleton(Db);
        services.AddSingleton<IAppSettingsService>(new SettingsStandIn(Settings));
        services.AddScoped<ILocationService, LocationStandIn>();
        services.AddScoped<ITagService, TagStandIn>();
        services.AddScoped<IClientService, ClientService>();
        services.AddScoped<IItemService, ItemService>();
        services.AddScoped<IItemCreateService, ItemCreateService>();
        services.AddScoped<IItemUpdateService, ItemUpdateService>();
        services.AddScoped<IItemAliasService, ItemAliasService>();
        services.AddScoped<IItemBomService, ItemBomService>();
        services.AddScoped<IResolveBomService, ResolveBomService>();
        services.AddScoped<IItemBundleConversionService, ItemBundleConversionService>();
        services.AddScoped<IBundleExpansionService, BundleExpansionService>();
        services.AddScoped<IKitExpansionService, KitExpansionService>();
        services.AddScoped<ILotService, LotService>();
        services.AddScoped<IInventoryService, InventoryService>();
        services.AddScoped<IInventoryManagementService, InventoryManagementService>();
        services.AddScoped<IInventoryReportingService, InventoryReportingService>();
        services.AddScoped<IInventoryAgingReportingService, InventoryAgingReportingService>();
        services.AddScoped<IInventoryMovementReportingService, InventoryMovementReportingService>();
        Provider = services.BuildServiceProvider();
    }

    public T Get<T>() where T : notnull => Provider.GetRequiredService<T>();

    /// <summary>Adds plain items straight to the context and returns them in order.</summary>
    public ItemMaster[] Items(params string[] numbers)
    {
        var items = numbers.Select(n => new ItemMaster { ItemNumber = n, IsActive = true }).ToArray();
        Db.ItemMasters.AddRange(items);
        Db.SaveChanges();
        return items;
    }

    public void Dispose()
    {
        Provider.Dispose();
        Db.Dispose();
    }

    private sealed class SettingsStandIn(AppSettings settings) : IAppSettingsService
    {
        public AppSettings GetSettings() => settings;
        public Task<AppSettings> GetSettingsAsync() => Task.FromResult(settings);
        public Task<ErrorOr<Success>> UpdateAsync(AppSettings data, bool restricted = true, bool allowTransitionFlags = false) =>
            throw new NotSupportedException();
    }

    private sealed class LocationStandIn(ManagerContext db) : ILocationService
    {
        public string GetUnknownLocationName() => "UNKNOWN";
        public Task<Location> GetUnknownLocationAsync() => db.Locations.FirstAsync(l => l.Name == "UNKNOWN");
        public int GetUnknownLocationId() => db.Locations.First(l => l.Name == "UNKNOWN").Id;
        public Task<int> GetUnknownLocationIdAsync() => Task.FromResult(GetUnknownLocationId());

        public async Task<ErrorOr<IReadOnlyList<int>>> CreateStubsAsync(CreateStubLocations data)
        {
            var stubs = data.LocationNames.Select(n => new Location { Name = n, DisplayName = n }).ToList();
            db.Locations.AddRange(stubs);
            await db.SaveChangesAsync();
            return stubs.Select(s => s.Id).ToList();
        }

        public Task<IReadOnlyList<ErrorOr<int>>> ImportAsync(IReadOnlyList<ImportLocation> data) => throw new NotSupportedException();
        public Task<ErrorOr<Success>> DeleteAsync(int locationId) => throw new NotSupportedException();
        public Task<List<Location>> GetEmptyLocationsAsync(LocationType? LocationType, Guid? FacilityId, int? Zone, int? Row, int? Bay, int? Tier) =>
            throw new NotSupportedException();
    }

    private sealed class TagStandIn : ITagService
    {
        public Task ResolveAndAttachAsync(ICollection<Tag> targetCollection, IReadOnlyList<string> values, string updatedBy, CancellationToken cancellationToken = default) =>
            Task.CompletedTask;
        public Task ReplaceAttachedTagsAsync(ICollection<Tag> targetCollection, IReadOnlyList<string> values, string updatedBy, CancellationToken cancellationToken = default) =>
            Task.CompletedTask;
        public Task<ErrorOr<Guid>> CreateAsync(AddOrUpdateTag data) => throw new NotSupportedException();
        public Task<ErrorOr<Success>> UpdateAsync(Guid id, AddOrUpdateTag data) => throw new NotSupportedException();
        public Task<ErrorOr<Success>> DeleteAsync(Guid id) => throw new NotSupportedException();
        public Task<ErrorOr<Success>> AssignAsync(Guid tagId, Guid entityId, TaggableEntityType entityType) => throw new NotSupportedException();
        public Task<ErrorOr<Success>> AssignByValueAsync(string tagValue, Guid entityId, TaggableEntityType entityType) => throw new NotSupportedException();
        public Task<ErrorOr<Success>> UnassignAsync(Guid tagId, Guid entityId, TaggableEntityType entityType) => throw new NotSupportedException();
        public Task<ErrorOr<Success>> SetEntityTagsAsync(Guid entityId, TaggableEntityType entityType, List<string> tagValues) => throw new NotSupportedException();
    }
}
