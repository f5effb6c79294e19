/*
 * Records a quantity of one item, optionally tied to a location, lot, LPN and user. It also keeps
 * cycle-count details and is stamped with a time-ordered Uid and a UTC creation time.
 */
using System;
using CYNOTIA.Cmn.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Entities;

public class Inventory : KeyedBaseEntity
{
   public Inventory()
   {
      // Guid.CreateVersion7 embeds a Unix-millisecond timestamp, so Uids created later generally
      // sort after earlier ones.
      Uid = Guid.CreateVersion7();
      // Set once at construction; assigning the property later replaces it.
      CreateDateTime = DateTime.UtcNow;
      ItemMaster = null!;
   }

   public Guid Uid { get; set; }

   /// <summary>
   /// Quantity, OldQuantity and AllocatedQuantity are independent integers that default to 0.
   /// Nothing in this class keeps them consistent with each other.
   /// </summary>
   public int Quantity { get; set; }
   public int OldQuantity { get; set; }
   public int AllocatedQuantity { get; set; }
   public DateTime CreateDateTime { get; set; }
   public DateTime? LastCycleCountDateTime { get; set; }

   public int ItemMasterId { get; set; }
   public ItemMaster ItemMaster { get; set; }

   public int? LocationId { get; set; }
   public Location? Location { get; set; }

   public int? LotId { get; set; }
   public Lot? Lot { get; set; }

   public Guid? LpnId { get; set; }
   public Abstract.Lpn? Lpn { get; set; }

   public int? UserId { get; set; }
   public User? User { get; set; }

   /// <summary>
   /// A second User reference, separate from UserId, which records who performed the last cycle
   /// count.
   /// </summary>
   public int? LastCycleCountUserId { get; set; }
   public User? LastCycleCountUser { get; set; }
}
