using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.CartTypes;
using CYNOTIA.Mgr.Services.Carts;
using CYNOTIA.Mgr.Services.PickingProcesses;
using CYNOTIA.Mgr.Services.WorkQueue;
using Microsoft.Extensions.DependencyInjection;

namespace CYNOTIA.Tests.Services.Carts;

/// <summary>
/// The cart, cart type, picking process and work queue services as a caller builds them, on
/// ManagerContext over SQLite in memory. Nothing on these paths needs SQL Server; only the unique-key
/// catch of PickingProcessService (SqlException numbers 2601/2627) is SQL Server specific and is
/// not reached here.
/// </summary>
public sealed class CartsHost : IDisposable
{
    public ManagerContext Db { get; } = TestDb.Create();
    public ServiceProvider Provider { get; }

    public CartsHost()
    {
        var services = new ServiceCollection();
        services.AddLogging();
        services.AddSingleton(Db);
        services.AddScoped<ICartTypeService, CartTypeService>();
        services.AddScoped<ICartService, CartService>();
        services.AddScoped<ICartOrderService, CartOrderService>();
        services.AddScoped<IPickingProcessService, PickingProcessService>();
        services.AddScoped<IWorkQueueService, WorkQueueService>();
        Provider = services.BuildServiceProvider();
    }

    public T Get<T>() where T : notnull => Provider.GetRequiredService<T>();

    /// <summary>
    /// Saves rows a caller's earlier work would have left (required text left null is stored
    /// empty), then forgets them so the services reload.
    /// </summary>
    public void Seed(params object[] entities)
    {
        Db.AddRange(entities);
        foreach (var entry in Db.ChangeTracker.Entries())
        {
            foreach (var p in entry.Properties.Where(p => p.Metadata.ClrType == typeof(string) && !p.Metadata.IsNullable && p.CurrentValue == null))
            {
                p.CurrentValue = string.Empty;
            }
        }
        Db.SaveChanges();
        Db.ChangeTracker.Clear();
    }

    /// <summary>A sales order with one item line and a pick ticket of <paramref name="lines"/> lines on the given cart.</summary>
    public PickTicket PickTicket(string number, int lines, int? cartId, PickingProcess? process = null)
    {
        var item = new ItemMaster { ItemNumber = "SKU-" + number };
        var order = new SalesOrder { OrderNumber = number };
        var orderLine = new ItemOrderLine { Order = order, ItemMaster = item, Quantity = lines };
        var ticket = new PickTicket { PickTicketNumber = number + "-PT-1", Order = order, PickingProcessId = process?.Id };
        for (var i = 0; i < lines; i++)
        {
            ticket.PickTicketLines.Add(new PickTicketLine { OrderLine = orderLine, ItemMaster = item, Quantity = 1, CurrentCartId = cartId });
        }
        Seed(item, order, orderLine, ticket);
        return ticket;
    }

    public void Dispose()
    {
        Provider.Dispose();
        Db.Dispose();
    }
}
