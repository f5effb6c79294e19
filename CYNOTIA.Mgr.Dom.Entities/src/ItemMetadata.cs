/*
 * Attaches a description, quantity and unit of measure to an item. It can optionally point to the
 * alias that the metadata applies to.
 */
using System;
using CYNOTIA.Cmn.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Entities;

public class ItemMetadata : KeyedBaseEntity
{
   public ItemMetadata()
   {
      Uid = Guid.CreateVersion7();
      ItemMaster = null!;
   }

   public Guid Uid { get; set; }
   public string? Description { get; set; }
   public int Quantity { get; set; }
   public string? UnitOfMeasure { get; set; }

   public int ItemMasterId { get; set; }
   public ItemMaster ItemMaster { get; set; }

   /// <summary>
   /// Stays null when the metadata applies to the item itself rather than to one of its aliases.
   /// </summary>
   public int? ItemAliasId { get; set; }
   public ItemAlias? ItemAlias { get; set; }
}
