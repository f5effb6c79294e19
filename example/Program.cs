// The caller's part, in short: build the services on ManagerContext (SQLite in memory stands in for
// SQL Server), then run one warehouse flow through them and print each result.
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Facilities.Create;
using CYNOTIA.Mgr.Services.Facilities.Create.Models;
using CYNOTIA.Mgr.Services.FulfillableConsolidations.Create;
using CYNOTIA.Mgr.Services.FulfillableConsolidations.Create.Models;
using CYNOTIA.Mgr.Services.Inventories.Core;
using CYNOTIA.Mgr.Services.Inventories.Core.Models;
using CYNOTIA.Mgr.Services.Items.Core.Models;
using CYNOTIA.Mgr.Services.Items.Create;
using CYNOTIA.Mgr.Services.Items.Create.Models;
using CYNOTIA.Mgr.Services.Locations.Create;
using CYNOTIA.Mgr.Services.Locations.Create.Models;
using CYNOTIA.Mgr.Services.OrderFulfillments.Create;
using CYNOTIA.Mgr.Services.OrderFulfillments.Create.Models;
using CYNOTIA.Mgr.Services.OrderProcesses;
using CYNOTIA.Mgr.Services.OrderProcesses.Models;
using CYNOTIA.Mgr.Services.PackingProcesses;
using CYNOTIA.Mgr.Services.PackingProcesses.Models;
using CYNOTIA.Mgr.Services.PickingProcesses;
using CYNOTIA.Mgr.Services.PickingProcesses.Models;
using CYNOTIA.Mgr.Services.SalesOrders.Create;
using CYNOTIA.Mgr.Services.SalesOrders.Create.Models;
using CYNOTIA.Mgr.Services.Zones.Create;
using CYNOTIA.Mgr.Services.Zones.Create.Models;
using ErrorOr;
using Mediator;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

// The in-memory database exists only while this connection stays open. The same open connection is
// handed to the context, so the schema and rows survive every SaveChanges and query until the
// program ends.
using var connection = new SqliteConnection("DataSource=:memory:");
connection.Open();

var services = new ServiceCollection();
services.AddDbContext<ManagerContext>(o => o.UseSqlite(connection));
// Only errors are logged, so the console holds little besides the step lines printed below.
services.AddLogging(b => b.AddConsole().SetMinimumLevel(LogLevel.Error));
// With a scoped lifetime, mediator handlers are resolved from the same scope as the services
// below, and so share its ManagerContext.
services.AddMediator((MediatorOptions o) => o.ServiceLifetime = ServiceLifetime.Scoped);
// Each service is registered under its interface (IXService -> XService), as the host does.
var assembly = typeof(IFacilityCreateService).Assembly;
// Every concrete, non-generic class in the services assembly is checked. It is registered only if
// it implements an interface named "I" plus its own name that is declared in that same assembly.
// For example, FacilityCreateService implementing IFacilityCreateService is added as scoped; a
// class without such an interface is ignored. A contract that is already registered, earlier in
// the loop or by the calls above, is skipped, so the first registration wins.
foreach (var type in assembly.GetTypes().Where(t => t is { IsClass: true, IsAbstract: false, IsGenericType: false }))
{
    var contract = type.GetInterface("I" + type.Name);
    if (contract is not null && contract.Assembly == assembly && !services.Any(s => s.ServiceType == contract))
    {
        services.AddScoped(contract, type);
    }
}

// Every service and the one ManagerContext come from this single scope, so db below is the same
// context instance the services save through.
using var provider = services.BuildServiceProvider();
using var scope = provider.CreateScope();
var sp = scope.ServiceProvider;
var db = sp.GetRequiredService<ManagerContext>();
// EnsureCreated builds the tables straight from the model, since the database starts empty.
db.Database.EnsureCreated();
// The host's database holds one settings row.
db.AppSettings.Add(new AppSettings { TimeZone = "UTC" });
db.SaveChanges();

// Passed as the acting user to each create call that takes one; the zone and location calls take
// none.
const string user = "example";
// Step either returns the value or ends the program. These two values become PickingProcessId and
// PackingProcessId below, so both calls must run before the order process is created.
var picking = Step("picking process", await sp.GetRequiredService<IPickingProcessService>().CreateAsync(new AddOrUpdatePickingProcess { Name = "Standard pick" }, user));
var packing = Step("packing process", await sp.GetRequiredService<IPackingProcessService>().CreateAsync(new AddOrUpdatePackingProcess { Name = "Standard pack" }, user));
// The sales order below names this process as "Ship" rather than by id, so the two names must
// match.
Step("order process", await sp.GetRequiredService<IOrderProcessService>().CreateAsync(new AddOrUpdateOrderProcess
{
    Name = "Ship", Type = OrderProcessType.Fulfillable, PickingProcessId = picking, PackingProcessId = packing,
}, user));

// Each value feeds the next call: the zone needs the facility, and the location needs both the
// facility and the zone.
var facility = Step("facility", await sp.GetRequiredService<IFacilityCreateService>().CreateAsync(new CreateFacilityWithNames { Name = "Main", IsActive = true }, user));
var zone = Step("zone", await sp.GetRequiredService<IZoneCreateService>().CreateAsync(new CreateZoneWithIds { Name = "Pick zone", FacilityId = facility }));
var location = Step("location", await sp.GetRequiredService<ILocationCreateService>().CreateAsync(new CreateLocationWithIds { Name = "A-01-01", FacilityId = facility, ZoneId = zone }));
// The sales order line refers to this item only by its number, "WIDGET".
var item = Step("item", await sp.GetRequiredService<IItemCreateService>().CreateAsync(new CreateItemWithNames { ItemNumber = "WIDGET" }, new AddOrUpdateItemConfig(), user));

var inventory = sp.GetRequiredService<IInventoryService>();
// Puts ten units of the item at the location; the last line prints the quantity found there after
// the order flow.
Step("stock received", await inventory.AddInventoryAsync(new AddOrUpdateInventory { ItemId = item, LocationId = location, Quantity = 10, UpdatedBy = user }));

// The line has no line number of its own, so AutoGenerateLineNumbersOnNull is set.
// AutoGeneratePickTicketOnCreate asks for the pick ticket that the next query looks up.
var order = Step("sales order", await sp.GetRequiredService<ISalesOrderCreateService>().CreateAsync(new CreateSalesOrderWithNames
{
    OrderNumber = "SO-1000", OrderProcess = "Ship", OrderLines = [new() { ItemNumber = "WIDGET", Quantity = 3 }],
}, new CreateSalesOrderConfig { AutoGenerateLineNumbersOnNull = true, AutoGeneratePickTicketOnCreate = true }, user));

// Single throws if the order has no pick ticket or more than one. AsNoTracking reads the ticket
// without attaching it to the shared context.
var ticket = db.PickTickets.AsNoTracking().Single(t => t.OrderId == order);
Console.WriteLine($"pick ticket: {ticket.PickTicketNumber}");
// The consolidation is built from that one ticket id; new() passes a default config.
var consolidation = Step("fulfillable consolidation", await sp.GetRequiredService<IFulfillableConsolidationCreateService>()
    .CreateAsync(new CreateFulfillableConsolidationWithIds { PickTicketIds = [ticket.Id] }, new(), user));
// The fulfillment points at the consolidation, and its number is then read back from the database
// by id.
var fulfillment = Step("fulfillment", await sp.GetRequiredService<IOrderFulfillmentCreateService>()
    .CreateAsync(new CreateOrderFulfillmentWithIds { FulfillableConsolidationId = consolidation }, new CreateOrderFulfillmentConfig(), user));
Console.WriteLine($"fulfillment number: {db.OrderFulfillments.AsNoTracking().Single(f => f.Id == fulfillment).OrderFulfillmentNumber}");

// Asks the same inventory service for what remains of the item at the location.
Console.WriteLine($"inventory left at A-01-01: {await inventory.GetInventoryQuantityAsync(location, item, null)}");
// Success exit code; any failed step has already ended the process with code 1.
return 0;

// Prints a step's result, or its errors and ends the program with a non-zero code.
static T Step<T>(string name, ErrorOr<T> result)
{
    // Environment.Exit stops the process at once, so result.Value is never read from an error and
    // no later step runs without its input.
    if (result.IsError)
    {
        // Every error is shown as "Code: Description", joined by "; ", for example "A: x; B: y".
        Console.Error.WriteLine($"{name} failed: " + string.Join("; ", result.Errors.Select(e => $"{e.Code}: {e.Description}")));
        Environment.Exit(1);
    }
    // The value is printed through its ToString, so an id shows as its number.
    Console.WriteLine($"{name}: {result.Value}");
    return result.Value;
}
