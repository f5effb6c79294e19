/*
 * Extends the shared pick-ticket service base with print-job, location and order-fulfillment
 * collaborators plus logging, and checks whether a pick ticket with a given number exists. The
 * database context and the other five services go to the base constructor, which this class then
 * reads through _db.
 */
using ErrorOr;
using Mediator;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.AppSetting;
using CYNOTIA.Mgr.Services.Inventories.Core;
using CYNOTIA.Mgr.Services.Locations;
using CYNOTIA.Mgr.Services.OrderFulfillments.Core;
using CYNOTIA.Mgr.Services.PickTicketLines;
using CYNOTIA.Mgr.Services.PrintJobs;

namespace CYNOTIA.Mgr.Services.PickTickets.Core;

public partial class PickTicketService : PickTicketServiceBase, IPickTicketService
{
    private const int _chunkSize = 2000;
    private const int _deleteBatchSize = 5000;

    private readonly IPrintJobService _printJobService;
    private readonly ILocationService _locationService;
    private readonly IOrderFulfillmentService _orderFulfillmentService;
    private readonly ILogger<PickTicketService> _logger;

    public PickTicketService(
        ManagerContext db,
        IAppSettingsService appSettingsService,
        IInventoryService inventoryService,
        IPickTicketLineService pickTicketLineService,
        IOrderLineCapacityService orderLineCapacityService,
        IPublisher publisher,
        IPrintJobService printJobService,
        ILocationService locationService,
        IOrderFulfillmentService orderFulfillmentService,
        ILogger<PickTicketService> logger)
        : base(db, appSettingsService, inventoryService, pickTicketLineService, orderLineCapacityService, publisher)
    {
        _printJobService = printJobService;
        _locationService = locationService;
        _orderFulfillmentService = orderFulfillmentService;
        _logger = logger;
    }

    /// <summary>
    /// Never builds an error value itself: the bool converts implicitly into ErrorOr, and database
    /// exceptions propagate to the caller.
    /// </summary>
    public async Task<ErrorOr<bool>> PickTicketExistsAsync(string pickTicketNumber)
    {
        // AnyAsync becomes an existence query, so no ticket rows are loaded; ConfigureAwait(false)
        // resumes without the captured synchronization context.
        return await _db.PickTickets
            .AnyAsync(o => o.PickTicketNumber == pickTicketNumber)
            .ConfigureAwait(false);
    }
}
