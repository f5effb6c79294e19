/*
 * Builds the putaway worklist from purchase-order receipts that are approved, still have quantity
 * left to put away, sit on a cart and belong to a PO that is not complete, optionally limited to
 * one cart. A first pass over the receipts gathers item IDs and lot numbers. Those are used to
 * batch-load open order sums, inventory sums, item masters and lots. A second pass merges receipts
 * that share a key from CreatePutawayGroupingKey into one PutawayItem, and each item carries the
 * per-PO quantities that make up its total.
 */
using System.Text;
using ErrorOr;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Receiving.Models;
using CYNOTIA.Mgr.Services.Shared.Models;
using PoStatus = CYNOTIA.Mgr.Dom.Entities.Enums.PoHeaderStatus;
using ApprovalStatus = CYNOTIA.Mgr.Dom.Entities.Enums.PoReceiptApprovalStatus;
using Microsoft.EntityFrameworkCore;
using LinqKit;

namespace CYNOTIA.Mgr.Services.Receiving;

public partial class ReceivingService : IReceivingService
{
    /// <summary>
    /// Gets the putaway list items for approved receipts that have not been fully put away
    /// </summary>
    public async Task<ErrorOr<List<PutawayItem>>> GetPutawayItemsAsync(int? cartId)
    {
        // Putaways are included because each receipt's remaining quantity is later computed in
        // memory by subtracting its putaway quantities.
        IQueryable<PoDetailReceipt> query = _db.PoDetailReceipts
            .AsNoTracking()
            .Include(pdr => pdr.Putaways)
            .Include(pdr => pdr.ReceivedLocation)
            .Include(pdr => pdr.ReceivedCart)
            .Include(pdr => pdr.ReceivedCartCompartment)
            .Include(pdr => pdr.PoDetail)
            .Include(pdr => pdr.PoDetail).ThenInclude(pd => pd.PoHeader);

        if (cartId.HasValue)
        {
            // Remaining quantity must be positive: a receipt of 10 with putaways of 4 and 6 has 0
            // left and is excluded.
            query = query.Where(pdr => pdr.PoDetail.PoHeader.Status != PoStatus.Complete && pdr.ApprovalStatus == ApprovalStatus.Approved &&
                pdr.ReceivedQuantity > pdr.Putaways.Sum(p => p.Quantity) && pdr.ReceivedCartId == cartId);
        }
        else
        {
            // Without a cart ID, every receipt that was received onto any cart qualifies.
            query = query.Where(pdr => pdr.PoDetail.PoHeader.Status != PoStatus.Complete && pdr.ApprovalStatus == ApprovalStatus.Approved &&
                pdr.ReceivedQuantity > pdr.Putaways.Sum(p => p.Quantity) && pdr.ReceivedCartId != null);
        }

        PoDetailReceipt[] receipts = await query.ToArrayAsync().ConfigureAwait(false);

        HashSet<int> itemIds = new();
        // Each distinct lot on the receipts adds an OR clause. hasLots records whether any clause
        // was added, and the lot query runs only when one was.
        var lotPredicate = PredicateBuilder.New<Lot>();
        var hasLots = false;
        foreach (var receipt in receipts)
        {
            // The HashSet keeps one ID per item when several receipts share an item.
            itemIds.Add(receipt.PoDetail!.ItemMasterId);
            if (!string.IsNullOrWhiteSpace(receipt.LotNumber))
            {
                hasLots = true;
                lotPredicate = lotPredicate.Or(l => l.LotNumber == receipt.LotNumber);
            }
        }

        // Get all open orders sums by item
        Dictionary<int, int> openOrdersByItem = await GetOpenOrderSumsAsync(itemIds).ConfigureAwait(false);

        // Get all on hand qty by item
        Dictionary<int, InventoryAggregateInfo> inventoryByItem = await GetInventorySumsAsync(itemIds).ConfigureAwait(false);

        Dictionary<int, ItemMaster> items = await _db.ItemMasters
            .AsNoTracking()
            .Include(im => im.PutawayZone)
            .Include(im => im.PreferredPutawayLocation)
            .Include(im => im.ItemMetadataList)
            .Include(im => im.ItemMetadataList).ThenInclude(im => im.ItemAlias)
            .Where(i => itemIds.Contains(i.Id))
            .ToDictionaryAsync(x => x.Id, x => x)
            .ConfigureAwait(false);

        var lotDic = new Dictionary<string, Lot>();
        if (hasLots)
        {
            // The result is keyed by lot number, so ToDictionaryAsync throws if two returned lots
            // share a number.
            lotDic = await _db.Lots
                .AsNoTracking()
                .Where(lotPredicate)
                .ToDictionaryAsync(l => l.LotNumber, l => l)
                .ConfigureAwait(false);
        }

        var index = 0;
        // One builder is reused for every call to CreatePutawayGroupingKey.
        var ctxKey = new StringBuilder();
        var itemDictionary = new Dictionary<string, PutawayItem>();
        var groupedPoNumbers = new Dictionary<string, List<PutawayReceipt>>();
        foreach (PoDetailReceipt receipt in receipts)
        {
            var itemHashKey = this.CreatePutawayGroupingKey(receipt, ctxKey);
            // A repeated key folds this receipt into the existing entry instead of creating a new
            // one.
            if (itemDictionary.ContainsKey(itemHashKey))
            {
                // poQty ends as this receipt's remaining quantity, and the entry grows by the same
                // amount. With an entry at 5 and a receipt of 8 with a putaway of 3, the entry
                // becomes 10 and this PO line records 5.
                var poQty = receipt.ReceivedQuantity;
                itemDictionary[itemHashKey].ReceivedQty += receipt.ReceivedQuantity;
                foreach (var putaway in receipt.Putaways)
                {
                    poQty -= putaway.Quantity;
                    itemDictionary[itemHashKey].ReceivedQty -= putaway.Quantity;
                }
                groupedPoNumbers[itemHashKey].Add(new PutawayReceipt()
                {
                    Id = receipt.PoDetail.PoHeaderId,
                    PoNumber = receipt.PoDetail.PoHeader.PoNumber?.ToUpper() ?? string.Empty,
                    LineNumber = receipt.PoDetail.LineNumber,
                    Qty = poQty
                });
            }
            else
            {

                ItemMaster? item = items[receipt.PoDetail.ItemMasterId];
                if (item is null) continue;

                // Id comes from index, which counts created entries from 0. Merged receipts do not
                // advance it, and the ReceiptId kept is the first receipt seen for the key.
                var putawayItem = new PutawayItem
                {
                    Id = index,
                    ReceiptId = receipt.Id,
                    ReceivedQty = receipt.ReceivedQuantity,
                    ItemId = item.Id,
                    ItemNumber = item.ItemNumber,
                    ItemDescription = item.ItemDescription ?? string.Empty,
                    ItemImageUrl = item.ImageUrl ?? string.Empty,
                    PutawayZone = item.PutawayZone?.Name ?? string.Empty,
                    PreferredLocation = item.PreferredPutawayLocation?.Name ?? string.Empty,
                    PutawaySequence = item.PreferredPutawayLocation?.PutawaySequence ?? 0,
                    RequireLotNumber = item.RequireLotNumber,
                    LotId = 0,
                    LotExpirationDateTime = string.Empty,
                    LotCreatedDateTime = string.Empty,
                    LotNumber = receipt.LotNumber ?? string.Empty,
                    CartId = receipt.ReceivedCartId ?? 0,
                    CartName = receipt.ReceivedCart?.Label ?? string.Empty,
                    CartCompartmentId = receipt.ReceivedCartCompartmentId,
                    CartCompartmentName = receipt.ReceivedCartCompartment?.CompartmentName ?? string.Empty,
                    ItemAliases = item.ItemMetadataList.Select(m => new FlatItemAlias
                    {
                        Id = m.ItemAliasId ?? 0,
                        Description = m.Description ?? string.Empty,
                        ItemId = m.ItemMasterId,
                        Value = m.ItemAlias is null ? string.Empty : m.ItemAlias.Value,
                        Quantity = m.Quantity
                    })
                };

                // add lot info
                if (hasLots && !string.IsNullOrEmpty(receipt.LotNumber) && lotDic.ContainsKey(receipt.LotNumber))
                {
                    // Lot ID and dates are filled only when the receipt's lot number matched a
                    // loaded lot. Otherwise the defaults of 0 and empty strings set above remain.
                    Lot lot = lotDic[receipt.LotNumber];
                    putawayItem.LotId = lot.Id;
                    putawayItem.LotCreatedDateTime = $"{lot.CreatedDateTime: MM/dd/yyyy}";
                    if (lot.ExpirationDate.HasValue)
                        putawayItem.LotExpirationDateTime = $"{lot.ExpirationDate: MM/dd/yyyy}";
                }

                // get if there is a backorder
                var inventoryTotal = 0;
                // Available stock is on-hand minus on-hold, and items absent from the sums count
                // as 0.
                if (inventoryByItem.ContainsKey(item.Id))
                {
                    var onHand = inventoryByItem[item.Id].OnHandQty;
                    var onHold = inventoryByItem[item.Id].OnHoldQty;
                    inventoryTotal = onHand - onHold;
                }
                var openOrderTotal = 0;
                if (openOrdersByItem.ContainsKey(item.Id))
                {
                    openOrderTotal = openOrdersByItem[item.Id];
                }
                // The backorder is open orders minus available stock. For example, open 12, on
                // hand 10 and on hold 3 give 7 available and a backorder of 5. A value of zero or
                // less leaves BackorderQty unset.
                var backorderQty = openOrderTotal - inventoryTotal;
                if (backorderQty > 0)
                {
                    putawayItem.BackorderQty = backorderQty;
                }

                // update for quantity putaway's have already been done
                foreach (var putaway in receipt.Putaways)
                {
                    // This turns ReceivedQty from the received quantity into the quantity still to
                    // put away.
                    putawayItem.ReceivedQty -= putaway.Quantity;
                }
                // The list is started after the subtraction so the first PO line records the
                // remaining quantity, not the received quantity.
                groupedPoNumbers[itemHashKey] = new List<PutawayReceipt>() { new PutawayReceipt()
                {
                Id = receipt.PoDetail.PoHeaderId,
                PoNumber = receipt.PoDetail.PoHeader.PoNumber?.ToUpper() ?? string.Empty,
                LineNumber = receipt.PoDetail.LineNumber,
                Qty = putawayItem.ReceivedQty
                } };
                itemDictionary[itemHashKey] = putawayItem;
                index++;
            }
        }

        // PO lists are attached only after every receipt is processed, so each item gets all the
        // lines merged into it.
        foreach (var kv in itemDictionary)
        {
            itemDictionary[kv.Key].PoNumbers = groupedPoNumbers[kv.Key];
        }

        return itemDictionary.Values.ToList();
    }
}
