using CYNOTIA.Mgr.Services.AppSetting;
using CYNOTIA.Mgr.Services.AssemblyConsolidations.Core;
using CYNOTIA.Mgr.Services.Bundles;
using CYNOTIA.Mgr.Services.FulfillableConsolidations.Core;
using CYNOTIA.Mgr.Services.Inventories.Core;
using CYNOTIA.Mgr.Services.Clients;
using CYNOTIA.Mgr.Services.ItemBoms;
using CYNOTIA.Mgr.Services.Locations;
using CYNOTIA.Mgr.Services.OrderFulfillments.Core;
using CYNOTIA.Mgr.Services.OrderProcesses;
using CYNOTIA.Mgr.Services.PickTicketBatches.Core;
using CYNOTIA.Mgr.Services.PickTicketLines;
using CYNOTIA.Mgr.Services.PickTickets.Core;
using CYNOTIA.Mgr.Services.PrintJobs;
using CYNOTIA.Mgr.Services.SalesOrders.Core;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace CYNOTIA.Tests;

/// <summary>
/// The generated mediator finds PickTicketBatchStatusRecalculationHandler, which answers every
/// pick ticket and batch state event, and ProjectPickTicketIntoConsolidationHandler, which answers
/// a completed pick ticket; a host that publishes them calls this to give them
/// IPickTicketBatchService, the consolidation services and what those need (kept where the host
/// already registered one).
/// </summary>
public static class BatchHandlerServices
{
    public static IServiceCollection AddPickTicketBatchService(this IServiceCollection services)
    {
        services.TryAddScoped<IPickTicketBatchService, PickTicketBatchService>();
        services.TryAddScoped<IPickTicketService, PickTicketService>();
        services.TryAddScoped<IFulfillableConsolidationService, FulfillableConsolidationService>();
        services.TryAddScoped<IAssemblyConsolidationService, AssemblyConsolidationService>();
        services.TryAddScoped<IAppSettingsService, AppSettingsService>();
        services.TryAddScoped<IInventoryService, InventoryService>();
        services.TryAddScoped<ILocationService, LocationService>();
        services.TryAddScoped<IPickTicketLineService, PickTicketLineService>();
        services.TryAddScoped<IOrderLineCapacityService, OrderLineCapacityService>();
        services.TryAddScoped<IBundleExpansionService, BundleExpansionService>();
        services.TryAddScoped<IResolveBomService, ResolveBomService>();
        services.TryAddScoped<IItemBomService, ItemBomService>();
        services.TryAddScoped<IPrintJobService, PrintJobService>();
        services.TryAddScoped<IOrderFulfillmentService, OrderFulfillmentService>();
        return services.AddSalesOrderService();
    }

    /// <summary>OrderFulfillmentService resets packs through ISalesOrderService: a host that builds it calls this.</summary>
    public static IServiceCollection AddSalesOrderService(this IServiceCollection services)
    {
        services.TryAddScoped<ISalesOrderService, SalesOrderService>();
        services.TryAddScoped<IAppSettingsService, AppSettingsService>();
        services.TryAddScoped<IOrderProcessService, OrderProcessService>();
        services.TryAddScoped<IClientService, ClientService>();
        services.TryAddScoped<IInventoryService, InventoryService>();
        services.TryAddScoped<ILocationService, LocationService>();
        return services;
    }
}
