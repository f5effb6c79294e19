/*
 * Holds one item's cost and price figures. These are a required base cost with optional material,
 * labor and overhead parts, wholesale and retail prices, an optional MSRP, and optional bulk and
 * seasonal discount percentages.
 */
using System;
using CYNOTIA.Cmn.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Entities;

public class ItemMasterPricingInfo : KeyedBaseEntity
{
   public ItemMasterPricingInfo()
   {
      Uid = Guid.CreateVersion7();
      Item = null!;
   }

   public Guid Uid { get; set; }

   /// <summary>
   /// BaseCost is stored on its own and is not computed from the optional cost parts. For example,
   /// setting material 2, labor 3 and overhead 1 leaves BaseCost unchanged.
   /// </summary>
   public decimal BaseCost { get; set; }

   public decimal? MaterialCost { get; set; }

   public decimal? LaborCost { get; set; }

   public decimal? OverheadCost { get; set; }

   public decimal WholesalePrice { get; set; }

   public decimal RetailPrice { get; set; }

   public decimal? Msrp { get; set; }

   /// <summary>
   /// Stored as a plain decimal; this class does not fix whether 10 means ten percent or the
   /// fraction 0.10.
   /// </summary>
   public decimal? BulkDiscountPercent { get; set; }

   public decimal? SeasonalDiscountPercent { get; set; }

   public int ItemId { get; set; }
   public ItemMaster Item { get; set; }
}
