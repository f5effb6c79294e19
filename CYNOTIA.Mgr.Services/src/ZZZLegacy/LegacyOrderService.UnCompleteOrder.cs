/*
 * Reverses an order's completion by checking the user and order, detaching the order from its
 * batch, clearing its picks through ResetPicksAsync and logging the reset. It then reloads the
 * batch the order came from, and if every order still in it is UnYanked, marks the batch Yanked.
 * When that batch still has orders, it also logs the change and passes a BatchComplete snapshot to
 * the caller's completeBatchAction. The order reset is saved before any batch check runs, so batch
 * errors returned later do not undo it.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy;

namespace CYNOTIA.Mgr.Services.ZZZLegacy
{
    public partial class LegacyOrderService : ILegacyOrderService
    {
        #region PackOne Functionality

        /// <summary>
        /// Returns the order's id on success, or a NotFound, Conflict or Failure error.
        /// orderLockAction is told which order ids were unlocked and is also handed to
        /// ResetPicksAsync. completeBatchAction receives the batch snapshot only when the batch is
        /// converted with orders in it.
        /// </summary>
        public async Task<ErrorOr<int>> UnCompleteOrderAsync(int orderId, int userId, Action<IEnumerable<int>> orderLockAction, Action<BatchComplete> completeBatchAction)
        {
            //Check to ensure user is real.
            User? user = await _userService.GetUserByIdAsync(userId).ConfigureAwait(false);
            // An unknown user stops the call before any data is read or changed.
            if (user == null)
            {
                return Error.NotFound("General.NotFound", "Could not find user.");
            }

            //Get the specific order.
            OrderHeader? order = await _db.OrderHeaders
                .Include(oh => oh.OrderDetails)
                .Include(oh => oh.Batch)
                .FirstOrDefaultAsync(oh => oh.Id == orderId).ConfigureAwait(false);

            // The order is loaded with its details and batch so the pick check and the batch name
            // below need no further queries.
            if (order == null)
            {
                return Error.NotFound("General.NotFound", "Order not found.");
            }

            // An order with any detail still flagged PickActive is refused, and nothing has been
            // modified at this point.
            if (order.OrderDetails.Any(o => o.PickActive))
            {
                return Error.Conflict("General.Conflict", "Order has active picks.");
            }

            // The batch name is captured here for the history log, because the batch link is
            // cleared below; it stays null for an order without a batch.
            string? currentBatch = null;
            if (order.BatchId != null)
            {
                // This relies on the Batch navigation loaded by the Include above whenever BatchId
                // is set.
                currentBatch = order.Batch.Name;
            }

            //Set BatchId to null in order and detach from batch.
            int? batchId = order.BatchId;
            // The old batch id is kept in batchId, because the batch is looked up again after the
            // order is saved without it.
            order.BatchId = null;
            order.CartCompartmentId = null;
            order.CartTypeId = null;

            //Reset the Chaos status.
            if (order.ChaosVerify)
            {
                order.ChaosVerify = false;
            }

            // Only orders in Hold status are unlocked, and the callback gets a one-element
            // collection holding this order's id before the change is saved.
            if (order.OrderStatus == LegacyOrderStatus.Hold)
            {
                //Unlock Order
                order.OrderLock = false;
                orderLockAction([order.Id]);
            }

            // This first save stores the detach before ResetPicksAsync runs, so that method sees
            // the order already outside its batch.
            await _db.SaveChangesAsync().ConfigureAwait(false);

            //CLEAR PICKS.
            await ResetPicksAsync(orderId, user.Id, orderLockAction).ConfigureAwait(false);

            // The reset record carries the batch name captured earlier, which is null when the
            // order had no batch.
            _db.HistoryLogs.Add(new HistoryLog()
            {
                OrderNumber = order.OrderNumber,
                DateTime1 = DateTime.UtcNow,
                RecordDateTime = DateTime.UtcNow,
                Type = HistoryLogRecordType.OrderReset,
                User = user?.UserName ?? string.Empty,
                Batch = currentBatch,
                Attributes = order.ExternalId
            });

            // After this save the order reset is complete and permanent, whatever the batch steps
            // below return.
            await _db.SaveChangesAsync().ConfigureAwait(false);

            //Check to see if batch exists.
            if (batchId == null)
            {
                // An order that had no batch still gets fully reset, but the caller receives a
                // Failure result instead of the id.
                return Error.Failure("General.Failure", "Batch Id not set.");
            }

            // The reset order was saved without a BatchId, so it is not among this batch's
            // OrderHeaders. Any remaining order with an active pick blocks the conversion.
            Batch? batch = await _db.Batches
                .Include(b => b.OrderHeaders)
                .ThenInclude(oh => oh.OrderDetails)
                .FirstOrDefaultAsync(b => b.Id == batchId);

            if (batch == null || batch.OrderHeaders.Any(h => h.OrderDetails.Any(d => d.PickActive)))
            {
                return Error.Conflict("General.Conflict", "Batch cannot be found, or contains active picks.");
            }

            // The full graph needed for the snapshot is loaded in one query. AsSplitQuery issues
            // separate SQL queries for the collections instead of one joined result that would
            // multiply rows.
            Batch? cbatch = await _db.Batches
                .Include(b => b.Zone)
                .Include(b => b.OrderHeaders)
                .Include(b => b.OrderHeaders)
                .ThenInclude(oh => oh.OrderDetails)
                .Include(b => b.OrderHeaders)
                .ThenInclude(oh => oh.Zone)
                .Include(b => b.OrderHeaders)
                .ThenInclude(oh => oh.CartCompartment)
                .Include(b => b.OrderHeaders)
                .ThenInclude(oh => oh.CartType)
                .Include(b => b.OrderHeaders)
                .ThenInclude(oh => oh.Client)
                .Include(b => b.OrderHeaders)
                .ThenInclude(oh => oh.OrderDetails)
                .ThenInclude(od => od.OrderDetailLotSerials)
                .Include(b => b.OrderHeaders)
                .ThenInclude(oh => oh.OrderDetails)
                .ThenInclude(od => od.OrderDetailPicks)
                .Include(b => b.OrderHeaders)
                .ThenInclude(oh => oh.OrderDetails)
                .ThenInclude(od => od.OrderDetailPicks)
                .ThenInclude(odp => odp.User)
                .Include(b => b.OrderHeaders)
                .ThenInclude(oh => oh.OrderDetails)
                .ThenInclude(od => od.ItemMaster)
                .Include(b => b.OrderHeaders)
                .ThenInclude(oh => oh.OrderDetails)
                .ThenInclude(od => od.PickLocation)
                .Include(b => b.OrderHeaders)
                .ThenInclude(oh => oh.OrderDetails)
                .ThenInclude(od => od.CurrentCart)
                .AsSplitQuery()
                .FirstOrDefaultAsync(b => b.Id == batchId);

            // Conversion requires every remaining order to be UnYanked. A batch left with no
            // orders passes, because Any on an empty collection is false.
            if (cbatch == null || cbatch.OrderHeaders.Any(o => o.OrderStatus != LegacyOrderStatus.UnYanked))
            {
                return Error.Conflict("General.Conflict", "Batch cannot be found, or contains incomplete orders");
            }

            // When the batch has no orders left, it is still set to Yanked below, but no batch log
            // is written and completeBatchAction is not called.
            bool convertToYanked = cbatch.OrderHeaders.Any();

            //Convert to Yanked
            cbatch.Status = BatchStatus.Yanked;

            if (convertToYanked)
            {
                //Take Picked, take cart from first CompletedOrder
                Cart? cart = null;
                // The cart label comes from the first detail of the first order. If that detail
                // has no current cart, the log records an empty label.
                if (cbatch.OrderHeaders.Any() && cbatch.OrderHeaders.First().OrderDetails.Any())
                {
                    cart = cbatch.OrderHeaders.First()?.OrderDetails?.First()?.CurrentCart;
                }

                //Batch History log
                _db.HistoryLogs.Add(new HistoryLog()
                {
                    Batch = cbatch.Name,
                    DateTime1 = DateTime.UtcNow,
                    RecordDateTime = DateTime.UtcNow,
                    Type = HistoryLogRecordType.BatchYanked,
                    Device = string.Empty,
                    User = string.Empty,
                    CartLabel = cart?.Label ?? string.Empty
                });

                // The Yanked status and the batch log are saved before the snapshot is built and
                // handed to the callback.
                await _db.SaveChangesAsync().ConfigureAwait(false);

                // Values are flattened into strings here. A Weight of 12.5 formats with "N" to
                // "12.50 lbs" under a culture using a dot separator. A numeric AssignedCartNumber
                // of 42 pads to "0000000042". A QuantityPicked of 3 becomes "3.0000" through "F4".
                // Missing zone, item master, pick location or cart become empty strings.
                List<OrderComplete> orders = cbatch.OrderHeaders
                    .Select(o => new OrderComplete
                    {
                        BatchName = cbatch.Name,
                        BatchType = cbatch.BatchType,
                        OrderNumber = o.OrderNumber,
                        ExternalId = o.ExternalId,
                        ClassName = o.ClassName,
                        CreateDateTime = o.CreateDateTime,
                        Type = o.Type,
                        DestinationAddress = o.DestinationAddress,
                        Priority = o.Priority,
                        OrderStatus = o.OrderStatus,
                        WaveStage = o.WaveStage,
                        Company = o.Company,
                        BillTo = o.BillTo,
                        PickStatus = o.PickStatus,
                        Weight = $"{o.Weight:N} lbs",
                        AssignedCartNumber = $"{o.AssignedCartNumber:0000000000}",
                        CustomerName = $"{o.CustomerNumber}",
                        Zone = o.Zone == null ? String.Empty : o.Zone.Name,
                        GenericUser1 = o.GenericUser1,
                        GenericUser2 = o.GenericUser2,
                        GenericUser3 = o.GenericUser3,
                        GenericUser4 = o.GenericUser4,
                        GenericUser5 = o.GenericUser5,
                        OrderDetails = o.OrderDetails.Select(od => new OrderCompleteDetail()
                        {
                            IsCube = od.IsCube,
                            CreateDateTime = od.CreateDateTime,
                            QuantityOrdered = od.QuantityOrdered,
                            CasePack = od.CasePack,
                            Priority = od.Priority,
                            OrderLineLotSerialNumber = od.OrderLineLotSerialNumber,
                            OrderLineDescription = od.OrderLineDescription,
                            OrderLineNumber = od.OrderLineNumber,
                            OrderLineOwner = od.OrderLineOwner,
                            OrderLineStatus = od.OrderLineStatus,
                            OrderLinePick = od.OrderLinePick,
                            OrderLinePack = od.OrderLinePack,
                            UpcNumber = od.UpcNumber,
                            SoftAlloted = od.SoftAlloted,
                            SoftAllotChange = od.SoftAllotChange,
                            PickLocationName = od.PickLocation?.Name ?? string.Empty,
                            AllowOrderAllot = od.AllowOrderAllot,
                            IsTaxable = od.IsTaxable,
                            IsDiscountable = od.IsDiscountable,
                            IsReportable = od.IsReportable,
                            GenericUser1 = od.GenericUser1,
                            GenericUser2 = od.GenericUser2,
                            GenericUser3 = od.GenericUser3,
                            GenericUser4 = od.GenericUser4,
                            GenericUser5 = od.GenericUser5,
                            Sku = od.ItemMaster == null ? String.Empty : od.ItemMaster.Sku,
                            Units = od.ItemMaster == null ? String.Empty : od.ItemMaster.Units,
                            ItemMasterDescription = od.ItemMaster == null ? String.Empty : od.ItemMaster.Description,
                            CurrentCart = od.CurrentCart == null ? String.Empty : od.CurrentCart.Name,
                            OrderDetailPicks = od.OrderDetailPicks.Select(odp => new OrderDetailPickDTO()
                            {
                                QuantityPicked = odp.QuantityPicked.ToString("F4"),
                                PickDateTime = odp.PickDateTime,
                                PickPallet = odp.PickPallet,
                                PickVehicle = odp.PickVehicle,
                                PickLane = odp.PickLane,
                                PickRow = odp.PickRow,
                                PickLevel = odp.PickLevel,
                                PickLotSerialNumber = odp.PickLotSerialNumber,
                                InventoryId = odp.InventoryId.ToString(),
                                PickedBy = odp.User?.UserName ?? string.Empty,
                                SlotItemLocationId = odp.SlotItemLocationId.ToString(),
                                CartLabel = odp.CartLabel,
                                CartLocationId = odp.CartLocationId?.ToString() ?? string.Empty,
                            }).ToList()
                        }).ToList()
                    }).ToList();

                // CompletedDateTime is the moment of this conversion in UTC, not any earlier
                // completion time of the batch.
                BatchComplete batchComplete = new BatchComplete()
                {
                    BatchNumber = cbatch.Name,
                    BatchType = cbatch.BatchType,
                    CreateDateTime = cbatch.CreateDateTime,
                    CompletedDateTime = DateTime.UtcNow,
                    Notes = cbatch.Notes,
                    Zone = cbatch.Zone?.Name ?? string.Empty,
                    Orders = orders,
                };

                // The callback receives the snapshot only after the batch's new status has been
                // saved.
                completeBatchAction(batchComplete);
            }

            // This save persists the Yanked status for an emptied batch, which skipped the save
            // inside the block.
            await _db.SaveChangesAsync().ConfigureAwait(false);

            // The result is the id of the order that was reset, not the batch id.
            return order.Id;
        }

        #endregion
    }
}
