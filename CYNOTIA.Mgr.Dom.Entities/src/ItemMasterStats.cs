/*
 * Carries two computed averages for one item: ordered quantity and quantity per location. The
 * class holds only the stored results, not the code that computes them.
 */
using System;
using CYNOTIA.Cmn.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Entities;

public class ItemMasterStats : KeyedBaseEntity
{
   public ItemMasterStats()
   {
      Uid = Guid.CreateVersion7();
      Item = null!;
   }

   public Guid Uid { get; set; }

   public decimal AverageOrderedQuantity { get; set; }
   public decimal AverageLocationQuantity { get; set; }

   public int ItemId { get; set; }
   public ItemMaster Item { get; set; }
}
