using System;
using CYNOTIA.Cmn.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Entities;

// Links a to-kit order line to the child work order that builds it.
public class ItemOrderLineWorkOrderLink : UniqueKeyedBaseEntity
{
   /// <summary>
   /// Both ends are required; navigations are null-forgiven until loaded.
   /// </summary>
   public ItemOrderLineWorkOrderLink()
   {
      ItemOrderLine = null!;
      WorkOrder = null!;
   }

   public Guid ItemOrderLineId { get; set; }
   public ItemOrderLine ItemOrderLine { get; set; }

   // Child to-kit work order for this line
   public Guid WorkOrderId { get; set; }
   public WorkOrder WorkOrder { get; set; }
}
