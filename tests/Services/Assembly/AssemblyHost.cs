using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Dom.Entities.ItemBoms;
using CYNOTIA.Mgr.Services.AppSetting;
using CYNOTIA.Mgr.Services.Assembly;
using CYNOTIA.Mgr.Services.AssemblyConsolidations.Core;
using CYNOTIA.Mgr.Services.AssemblyConsolidations.Create;
using CYNOTIA.Mgr.Services.AssemblyConsolidations.Update;
using CYNOTIA.Mgr.Services.Inventories.Core;
using CYNOTIA.Mgr.Services.Inventories.Core.Models;
using CYNOTIA.Mgr.Services.ItemBoms;
using CYNOTIA.Mgr.Services.Locations;
using CYNOTIA.Mgr.Services.Lots;
using CYNOTIA.Mgr.Services.ProductionRuns.Core;
using CYNOTIA.Mgr.Services.ProductionRuns.Create;
using CYNOTIA.Mgr.Services.ProductionRuns.Update;
using CYNOTIA.Mgr.Services.WorkStations.Core;
using Mediator;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace CYNOTIA.Tests.Services.Assembly;

/// <summary>
/// The assembly and production run services as a caller builds them: ManagerContext on an open
/// SQLite in-memory connection (EnsureCreated), logging, the generated mediator (so the production
/// run status handler runs on publish), the inventory, lot and BOM services they call. Everything
/// on these paths is EF LINQ, so it all runs on SQLite.
/// <para>Seeds a plant with settings (inventory and lot tracking on), locations STOCK, BENCH-1 and
/// FG, components C1 and C2, a kit KIT whose active BOM takes 2 C1 and 1 C2, a user, work order
/// WO-1 with a kit line for 2 KIT, and cart CART-7.</para>
/// </summary>
internal sealed class AssemblyHost : IDisposable
{
    private readonly SqliteConnection _connection = new("DataSource=:memory:");
    private readonly ServiceProvider _provider;
    private readonly IServiceScope _scope;

    public AssemblyHost()
    {
        _connection.Open();
        var services = new ServiceCollection();
        services.AddDbContext<ManagerContext>(o => o.UseSqlite(_connection));
        services.AddLogging();
        services.AddMediator((MediatorOptions o) => o.ServiceLifetime = ServiceLifetime.Scoped);
        services.AddScoped<IAppSettingsService, AppSettingsService>();
        services.AddScoped<ILocationService, LocationService>();
        services.AddScoped<IInventoryService, InventoryService>();
        services.AddScoped<ILotService, LotService>();
        services.AddScoped<IItemBomService, ItemBomService>();
        services.AddScoped<IResolveBomService, ResolveBomService>();
        services.AddScoped<IWorkStationService, WorkStationService>();
        services.AddScoped<IAssemblyConsolidationService, AssemblyConsolidationService>();
        services.AddScoped<CYNOTIA.Mgr.Services.FulfillableConsolidations.Core.IFulfillableConsolidationService, CYNOTIA.Mgr.Services.FulfillableConsolidations.Core.FulfillableConsolidationService>();
        services.AddScoped<IAssemblyConsolidationCreateService, AssemblyConsolidationCreateService>();
        services.AddScoped<IAssemblyConsolidationUpdateService, AssemblyConsolidationUpdateService>();
        services.AddScoped<IProductionRunService, ProductionRunService>();
        services.AddScoped<IProductionRunCreateService, ProductionRunCreateService>();
        services.AddScoped<IProductionRunUpdateService, ProductionRunUpdateService>();
        services.AddScoped<IAssemblyService, AssemblyService>();
        _provider = services.BuildServiceProvider();
        _scope = _provider.CreateScope();
        Db.Database.EnsureCreated();

        Plant = new Facility { Name = "Plant" };
        Stock = new Location { Name = "STOCK", DisplayName = "STOCK", Facility = Plant };
        Bench = new Location { Name = "BENCH-1", DisplayName = "BENCH-1", Facility = Plant };
        Finished = new Location { Name = "FG", DisplayName = "FG", Facility = Plant };
        C1 = new ItemMaster { ItemNumber = "C1", ItemDescription = "Screw", IsActive = true };
        C2 = new ItemMaster { ItemNumber = "C2", ItemDescription = "Panel", IsActive = true };
        Kit = new ItemMaster { ItemNumber = "KIT", ItemDescription = "Cabinet", IsActive = true, FulfillmentType = FulfillmentType.Kit };
        Version = new ItemBomVersion { VersionNumber = 1, Status = ItemBomVersionStatus.Active, EffectiveFromUtc = DateTime.UtcNow.AddDays(-1), Notes = "" };
        Version.Components.Add(new ItemBomComponent { ItemMaster = C1, Quantity = 2, Sequence = 1 });
        Version.Components.Add(new ItemBomComponent { ItemMaster = C2, Quantity = 1, Sequence = 2 });
        var bom = new ItemBom { ItemMaster = Kit, IsActive = true };
        bom.Versions.Add(Version);
        User = new User { UserName = "assembler", Active = true };
        Cart = new Cart { Label = "CART-7" };
        WorkOrder = new WorkOrder { OrderNumber = "WO-1", Type = OrderType.WorkOrder, Facility = Plant };
        KitLine = new ItemOrderLine { Order = WorkOrder, LineNumber = 1, Quantity = 2, ItemMaster = Kit, FulfillmentTypeSnapshot = FulfillmentType.Kit, SourceItemBomVersion = Version };
        Seed(new AppSettings { TimeZone = "UTC", TrackInventory = true, TrackLotInventory = true },
            Plant, Stock, Bench, Finished, C1, C2, Kit, bom, User, Cart, WorkOrder, KitLine);
        Get<ILocationService>().GetUnknownLocationIdAsync().GetAwaiter().GetResult();
    }

    public Facility Plant { get; }
    public Location Stock { get; }
    public Location Bench { get; }
    public Location Finished { get; }
    public ItemMaster C1 { get; }
    public ItemMaster C2 { get; }
    public ItemMaster Kit { get; }
    public ItemBomVersion Version { get; }
    public User User { get; }
    public Cart Cart { get; }
    public WorkOrder WorkOrder { get; }
    public ItemOrderLine KitLine { get; }

    public ManagerContext Db => Get<ManagerContext>();

    public T Get<T>() where T : notnull => _scope.ServiceProvider.GetRequiredService<T>();

    /// <summary>A second context on the same database, to read what was saved.</summary>
    public ManagerContext Fresh() => new(new DbContextOptionsBuilder<ManagerContext>().UseSqlite(_connection).Options);

    /// <summary>
    /// Saves rows a caller's earlier work would have left, then forgets them so services reload.
    /// Required text columns the rows leave null are stored empty.
    /// </summary>
    public void Seed(params object[] entities)
    {
        Db.AddRange(entities);
        foreach (var entry in Db.ChangeTracker.Entries())
        {
            foreach (var property in entry.Properties.Where(p => p.Metadata.ClrType == typeof(string) && !p.Metadata.IsNullable && p.CurrentValue == null))
            {
                property.CurrentValue = string.Empty;
            }
        }
        Db.SaveChanges();
        Db.ChangeTracker.Clear();
    }

    /// <summary>
    /// A picked pick ticket of WO-1 for the kit line: one line per (component, quantity, lot),
    /// each picked in full onto the cart when one is given.
    /// </summary>
    public PickTicket PickedTicket(string number, Cart? cart, params (ItemMaster Item, int Quantity, Lot? Lot)[] lines)
    {
        var ticket = new PickTicket { PickTicketNumber = number, OrderId = WorkOrder.Id, FacilityId = Plant.Id };
        var lineNumber = 0;
        foreach (var (item, quantity, lot) in lines)
        {
            var line = new PickTicketLine
            {
                LineNumber = ++lineNumber,
                Quantity = quantity,
                ItemMasterId = item.Id,
                OrderLineId = KitLine.Id,
                LotId = lot?.Id,
#pragma warning disable CS0612 // the cart the picks sit on
                CurrentCartId = cart?.Id,
#pragma warning restore CS0612
            };
            line.Picks.Add(new Pick { Quantity = quantity, LotId = lot?.Id });
            ticket.PickTicketLines.Add(line);
        }
        Seed(ticket);
        return ticket;
    }

    public async Task StockAsync(Location location, ItemMaster item, int quantity, string? lotNumber = null) =>
        Assert.False((await Get<IInventoryService>().AddInventoryAsync(new AddOrUpdateInventory
        {
            ItemId = item.Id, LocationId = location.Id, Quantity = quantity, LotNumber = lotNumber, UpdatedBy = "seed",
        })).IsError);

    public int OnHand(Location location, ItemMaster item)
    {
        using var db = Fresh();
        return db.Inventories.Where(i => i.LocationId == location.Id && i.ItemMasterId == item.Id).Sum(i => i.Quantity);
    }

    public void Dispose()
    {
        _scope.Dispose();
        _provider.Dispose();
        _connection.Dispose();
    }
}
