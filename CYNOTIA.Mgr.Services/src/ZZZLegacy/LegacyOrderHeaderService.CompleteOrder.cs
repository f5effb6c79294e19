/*
 * Marks one order header Complete, fills in a zero-quantity pick for each line that was never
 * picked, writes history log records and then reports the completion to the caller through two
 * callbacks. The order is loaded once with its lines, carts, picks, lot/serials and batch, and all
 * changes go through the shared _db context with several saves along the way. pickCompleteAction
 * runs once for each line that had no pick, and orderCompleteAction runs once at the end. Last,
 * the batch is closed if every order in it is now Complete.
 */
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy;

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

public partial class LegacyOrderHeaderService : ILegacyOrderHeaderService
{
    public async Task CompleteOrder(int id, Action<OrderComplete> orderCompleteAction, Action<PickComplete> pickCompleteAction, string? user = null)
    {
        // The batch is loaded together with its own order headers so the batch-closing check at
        // the end can look at every order in it without another query. An unknown id gives null,
        // and the method then does nothing.
        var oh = await _db.OrderHeaders
                    .Include(oh => oh.Batch!).ThenInclude(b => b.OrderHeaders).Include(oh => oh.Area).Include(oh => oh.Client).Include(oh => oh.CartCompartment).Include(oh => oh.CartType)
                    .Include(oh => oh.OrderDetails)
                    .Include(oh => oh.OrderDetails).ThenInclude(od => od.ItemMaster)
                    .Include(oh => oh.OrderDetails).ThenInclude(od => od.CurrentCart)
                    .Include(oh => oh.OrderDetails).ThenInclude(od => od.PreviousCart)
                    .Include(oh => oh.OrderDetails).ThenInclude(od => od.PickLocation)
                    .Include(oh => oh.OrderDetails).ThenInclude(od => od.OrderDetailLotSerials)
                    .Include(oh => oh.OrderDetails).ThenInclude(od => od.OrderDetailPicks)
                    .Include(oh => oh.OrderDetails).ThenInclude(od => od.OrderDetailPicks).ThenInclude(odp => odp.User)
                    .AsSplitQuery()
                    .FirstOrDefaultAsync(oh => oh.Id == id).ConfigureAwait(false);
        // Orders already Complete are skipped completely, so calling this twice does not write
        // history twice or fire the callbacks twice.
        if (oh != null && oh.OrderStatus != Dom.Entities.Enums.LegacyOrderStatus.Complete)
        {
            oh.OrderStatus = Dom.Entities.Enums.LegacyOrderStatus.Complete;
            oh.CompletedDateTime = DateTime.UtcNow;
            oh.OrderLock = false;
            // The header's new status, completion time and released lock are saved before any line
            // is touched, so they are stored even if later steps fail.
            await _db.SaveChangesAsync().ConfigureAwait(false);
            // The current cart of the first line that has one becomes the fallback cart for lines
            // that have none.
            var dWithCart = oh.OrderDetails.FirstOrDefault(od => od.CurrentCart != null);
            Cart? cart = null;
            if (dWithCart != null && dWithCart.CurrentCart != null)
            {
                cart = dWithCart.CurrentCart;
            }

            foreach (var od in oh.OrderDetails)
            {
                // Lines already Packed keep that status. Every other line is forced to
                // Complete, whatever quantity was picked.
                if (od.Status != Dom.Entities.Enums.OrderDetailStatus.Complete && od.Status != Dom.Entities.Enums.OrderDetailStatus.Packed)
                {
                    od.Status = Dom.Entities.Enums.OrderDetailStatus.Complete;
                }
                // Only lines without any pick get here. They receive a synthetic pick of quantity
                // 0, so that after this loop every line has at least one pick row for the reports
                // below.
                if (od.OrderDetailPicks.Count <= 0)
                {
                    if (od.CurrentCart == null && cart != null)
                    {
                        od.CurrentCart = cart;
                    }
                    // cartType is never set anywhere below, so CartTypeName on the synthetic pick
                    // stays empty.
                    var cartLabel = "";
                    var cartType = "";
                    // The label comes from the line's current cart, which may just have been set
                    // to the fallback cart. If there is none it comes from the previous cart, and
                    // otherwise it stays empty.
                    if (od.CurrentCart != null)
                    {
                        cartLabel = od.CurrentCart.Label;
                    }
                    else if (od.PreviousCart != null)
                    {
                        cartLabel = od.PreviousCart.Label;
                    }
                    var odp = new OrderDetailPick
                    {
                        OrderDetailId = od.Id,
                        PickedDateTime = DateTime.UtcNow,
                        Quantity = 0,
                        BatchName = oh.Batch != null ? oh.Batch.Name : "",
                        CartLabel = cartLabel,
                        CartTypeName = cartType,
                        PackComplete = false,
                        UOM = od.UnitOfMeasure,
                    };
                    od.OrderDetailPicks.Add(odp);

                    // The synthetic pick is saved before the line's PickComplete history entry is
                    // written. That entry then reads the pick list, which now holds just this zero
                    // pick, so Qty1 comes out as "0" while Qty2 holds the ordered quantity.
                    await _db.SaveChangesAsync().ConfigureAwait(false);
                    // Serial and Lot join all of the line's lot/serial values with ", ", so two
                    // rows with serials S1 and S2 give "S1, S2". User is taken from the first
                    // pick's user and falls back to an empty string when that pick has no user.
                    _db.HistoryLogs.Add(new HistoryLog
                    {
                        OrderNumber = oh.OrderNumber,
                        Location1 = od.PickLocation?.Name ?? string.Empty,
                        Qty1 = od.OrderDetailPicks.Sum(odp => odp.Quantity).ToString(),
                        Qty2 = od.Quantity.ToString(),
                        UOM = od.UnitOfMeasure.ToUOMString(),
                        CartLabel = cartLabel,
                        ItemNumber = od.ItemMaster.ItemNumber,
                        ItemDescription = od.ItemMaster.ItemDescription,
                        User = od.OrderDetailPicks?.First()?.User?.Id.ToString() ?? string.Empty,
                        Batch = oh.Batch?.Name ?? string.Empty,
                        Serial = od.OrderDetailLotSerials != null && od.OrderDetailLotSerials.Any()
                                ? od.OrderDetailLotSerials.Select(d => d.SerialNumber).Aggregate((c, n) => c + ", " + n) : "",
                        Lot = od.OrderDetailLotSerials != null && od.OrderDetailLotSerials.Any()
                                ? od.OrderDetailLotSerials.Select(d => d.LotNumber).Aggregate((c, n) => c + ", " + n) : "",
                        DateTime1 = DateTime.UtcNow,
                        RecordDateTime = DateTime.UtcNow,
                        Type = Dom.Entities.Enums.HistoryLogRecordType.PickComplete,
                        Attributes = od.HostId
                    });
                    await _db.SaveChangesAsync().ConfigureAwait(false);
                    // Reports the zero pick to the caller with quantity 0, a single detail of
                    // quantity 0 and an empty pick location.
                    var pickComplete = new PickComplete
                    {
                        PickLocation = "",
                        OrderNumber = od.OrderHeader.OrderNumber,
                        ItemNumber = od.ItemMaster.ItemNumber,
                        LineNote = od.Notes,
                        HostId = od.HostId,
                        OrderExternalId = od.OrderHeader.ExternalId,
                        UOM = od.UnitOfMeasure,
                        Quantity = 0,
                        BundleNumber = od.BundleNumber,
                        PickedDateTime = odp.PickedDateTime,
                        BatchName = oh.Batch?.Name ?? string.Empty,
                        Details = [new PickCompleteDetail { DetailQuantity = 0 }],
                        LineNumber = od.LineNumber,
                        ClientCode = oh.Client?.Prefix ?? string.Empty,
                    };
                    // Called once per synthetic pick, after both the pick and its history log have
                    // been saved.
                    pickCompleteAction(pickComplete);
                }
            }
            // Writes one OrderComplete history record per order. Attributes uses First(), so the
            // order must have at least one line or this throws after the earlier saves have
            // already been committed.
            _db.HistoryLogs.Add(new HistoryLog
            {
                OrderNumber = oh.OrderNumber,
                Batch = oh.Batch?.Name,
                DateTime1 = oh.CompletedDateTime,
                RecordDateTime = DateTime.UtcNow,
                Type = Dom.Entities.Enums.HistoryLogRecordType.OrderComplete,
                User = user,
                CartLabel = oh.CartType?.Name ?? string.Empty,
                CustomField1 = oh.CustomField1,
                CustomField2 = oh.CustomField2,
                CustomField3 = oh.CustomField3,
                CustomField4 = oh.CustomField4,
                CustomField5 = oh.CustomField5?.ToString(),
                Attributes = oh.OrderDetails.First().HostId,
                Area1 = oh.Area?.Name ?? string.Empty,
            });
            await _db.SaveChangesAsync().ConfigureAwait(false);
            // CompletedShort is true when any line's ordered quantity is above the sum of its
            // picks. For example, ordered 5 with picks of 2 and 1 gives 5 > 3, so true. Lines that
            // were forced to Complete with a zero pick count as short whenever they ordered more
            // than 0.
            var orderComplete = new OrderComplete
            {
                OrderNumber = oh.OrderNumber,
                Cart = oh.OrderDetails.First()?.CurrentCart?.Label,
                BatchName = oh.Batch?.Name,
                CartCompartment = oh.CartCompartment?.CompartmentName,
                CartType = oh.CartType?.Name,
                PickCompletes = [],
                HostId = oh.ExternalId,
                SystemDefinedField = oh.SystemDefinedField,
                CompletedShort = oh.OrderDetails.Any(od => od.Quantity > od.OrderDetailPicks.Sum(odp => odp.Quantity)),
                Host = oh.ECommerceShop,
                CustomField1 = oh.CustomField1,
                CustomField2 = oh.CustomField2,
                CustomField3 = oh.CustomField3,
                CustomField4 = oh.CustomField4,
                CustomField5 = oh.CustomField5,
                ClientCode = oh.Client?.Prefix ?? string.Empty,
                Area = oh.Area?.Name ?? string.Empty,
            };
            // Adds one PickComplete for every line, including lines picked before this call.
            // Quantity is the total of all picks on the line, and the first pick's time and user
            // are used, with the time falling back to now.
            foreach (var d in oh.OrderDetails)
            {
                orderComplete.PickCompletes.Add(new PickComplete
                {
                    LineNumber = d.LineNumber,
                    ItemNumber = d.ItemMaster?.ItemNumber,
                    LineNote = d.Notes,
                    HostId = d.HostId,
                    PickedDateTime = d.OrderDetailPicks?.FirstOrDefault(dp => dp.OrderDetailId == d.Id)?.PickedDateTime ?? DateTime.UtcNow,
                    OrderNumber = d.OrderHeader.OrderNumber,
                    PickLocation = d.PickLocation?.Name,
                    Quantity = d.OrderDetailPicks?.Sum(odp => odp.Quantity) ?? 0,
                    UOM = d.UnitOfMeasure,
                    BundleNumber = d.BundleNumber,
                    CartLabel = d.CurrentCart?.Label,
                    HasOverflow = d.HasOverflow,
                    UserId = d.OrderDetailPicks?.FirstOrDefault()?.User?.UserName,
                    BatchName = oh.Batch?.Name,
                    CartCompartment = oh.CartCompartment?.CompartmentName,
                    CartType = oh.CartType?.Name,
                    Details = d.OrderDetailLotSerials.Select(odl => new PickCompleteDetail
                    {
                        LotNumber = odl.LotNumber,
                        DetailQuantity = odl.Quantity,
                        SerialNumber = odl.SerialNumber,
                    }).ToList(),
                    ClientCode = oh.Client?.Prefix ?? string.Empty,
                });
            }
            // The order callback runs only after the order history record has been saved.
            orderCompleteAction(orderComplete);
            // This order already counts as Complete here because its status was set on the same
            // tracked entity. The batch therefore closes when this was the last open order in it,
            // and that status change is saved separately.
            if (oh.Batch != null && oh.Batch.OrderHeaders.All(oh => oh.OrderStatus == Dom.Entities.Enums.LegacyOrderStatus.Complete))
            {
                oh.Batch.Status = Dom.Entities.Enums.BatchStatus.Closed;
                await _db.SaveChangesAsync().ConfigureAwait(false);
            }
        }
    }
}
