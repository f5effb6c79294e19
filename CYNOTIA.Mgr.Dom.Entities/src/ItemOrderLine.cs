/*
 * Specializes an order line to a single item. It adds a fulfillment-type snapshot, an optional BOM
 * version and kit configuration, pick progress with timestamps, and optional lot, serial, target
 * LPN and short records. The constructor marks each new line as item-kind and atomic, so by
 * default its quantity is routed whole to a single pick ticket line.
 */
using System;
using System.Collections.Generic;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Dom.Entities.ItemBoms;

namespace CYNOTIA.Mgr.Dom.Entities;

public class ItemOrderLine : OrderLine
{
   public ItemOrderLine()
   {
      ItemMaster = null!;
      PickTicketLines = new List<PickTicketLine>();
      // Set to true by default, so splitting a line across tickets must be turned on explicitly by
      // setting this to false.
      RoutingAtomic = true;
      // OrderLineKind is an inherited property; fixing it here lets code that handles the base
      // OrderLine tell item lines apart.
      OrderLineKind = OrderLineKind.Item;
   }

   /// <summary>
   /// The key is nullable, while ItemMaster is declared non-null and only suppressed with null!. A
   /// line without an item therefore has a null navigation at run time.
   /// </summary>
   public int? ItemMasterId { get; set; }
   public ItemMaster ItemMaster { get; set; }

   /// <summary>
   /// Holds its own value, so later changes to the item's FulfillmentType do not alter it.
   /// </summary>
   public FulfillmentType FulfillmentTypeSnapshot { get; set; }

   public Guid? SourceItemBomVersionId { get; set; }
   public ItemBomVersion? SourceItemBomVersion { get; set; }

   /// <summary>
   /// Holds only an identifier with no navigation. The kit's work order is reached instead through
   /// WorkOrderLink.
   /// </summary>
   public Guid? KitConfigurationId { get; set; }
   public ItemOrderLineWorkOrderLink? WorkOrderLink { get; set; }

   // When true, quantity cannot be split across multiple pick tickets (one PTL per line, Quantity == full Qty)
   public bool RoutingAtomic { get; set; }

   public PickStatus PickStatus { get; set; }
   /// <summary>
   /// Both timestamps are null until assigned, and nothing here enforces that the start time
   /// precedes the completion time.
   /// </summary>
   public DateTime? PickingStartedDateTime { get; set; }
   public DateTime? PickingCompletedDateTime { get; set; }
   public int? LotId { get; set; }
   public Lot? Lot { get; set; }
   public int? SerialId { get; set; }
   public Serial? Serial { get; set; }

   public Guid? TargetLpnId { get; set; }
   public Abstract.Lpn? TargetLpn { get; set; }
   public Guid? ShortId { get; set; }
   public PickTicketLineShort? Short { get; set; }

   public List<PickTicketLine> PickTicketLines { get; set; }
}
