/*
 * Models one component of a deprecated kit: a quantity, an optional item, and a required parent
 * header.
 */
using System;
using CYNOTIA.Mgr.Dom.Entities.Abstract;

namespace CYNOTIA.Mgr.Dom.Entities;

[Obsolete("Item bundle line for legacy/WMS Fusion order management. Replaced by ItemBomComponent in new order management; will be removed once the WMS Fusion cutover completes.")]
public class KitItem : LegacyEntity
{
   public KitItem()
   {
      KitHeader = null!;
   }

   public int Quantity { get; set; }

   /// <summary>
   /// Nullable, so a component line can exist without an item; Item is then null.
   /// </summary>
   public int? ItemMasterId { get; set; }
   public ItemMaster? Item { get; set; }

   public int KitHeaderId { get; set; }
   public KitHeader KitHeader { get; set; }
}
