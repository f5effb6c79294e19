/*
 * Writes a PackingComplete history log entry when an OrderFulfillmentCompletedEvent arrives. It
 * reads the fulfillment together with its order and shipping packages without tracking. Device and
 * user come from the most recently updated closed package, and the custom fields and the order's
 * external id are copied onto the entry. The entry is saved through the same ManagerContext, and
 * an unknown fulfillment id writes nothing.
 */
using Microsoft.EntityFrameworkCore;
using Mediator;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst.Events.OrderFulfillments;

namespace CYNOTIA.Mgr.Services.OrderFulfillments.Handlers;

public sealed class PackingCompleteHistoryLogHandler : INotificationHandler<OrderFulfillmentCompletedEvent>
{
    private ManagerContext _db;

    public PackingCompleteHistoryLogHandler(ManagerContext db)
    {
        _db = db;
    }

    public async ValueTask Handle(
        OrderFulfillmentCompletedEvent evt,
        CancellationToken              cancellationToken)
    {
        var fulfillment = await _db.OrderFulfillments
                                   .AsNoTracking()
                                   .Include(of => of.Order)
                                   .Include(of => of.ShippingPackages)
                                   .FirstOrDefaultAsync(of => of.Id == evt.FulfillmentId, cancellationToken)
                                   .ConfigureAwait(false);

        if (fulfillment is null)
        {
            return;
        }

        // When no package is Closed this is null, so Device and User are stored as null and the
        // entry is still written.
        var lastPackingPackage =
            fulfillment.ShippingPackages
                       .Where(sp => sp.Status == ShippingPackageStatus.Closed)
                       .OrderByDescending(sp => sp.UpdatedDateTime)
                       .FirstOrDefault();

        // A null CustomField5 is stored as an empty string rather than null, and RecordDateTime is
        // taken in UTC at the moment of handling.
        _db.HistoryLogs.Add(new HistoryLog
        {
            Type            = HistoryLogRecordType.PackingComplete,
            OrderNumber     = fulfillment.OrderFulfillmentNumber,
            Device          = lastPackingPackage?.Device,
            User            = lastPackingPackage?.User,
            CustomField1    = fulfillment.CustomField1,
            CustomField2    = fulfillment.CustomField2,
            CustomField3    = fulfillment.CustomField3,
            CustomField4    = fulfillment.CustomField4,
            CustomField5    = fulfillment.CustomField5?.ToString() ?? string.Empty,
            Attributes      = fulfillment.Order.ExternalId,
            RecordDateTime  = DateTime.UtcNow
        });

        await _db.SaveChangesAsync(cancellationToken)
                 .ConfigureAwait(false);
    }
}
