/*
 * Represents a lot number with an optional expiration date and the inventory records that carry
 * that lot.
 */
using System;
using System.Collections.Generic;
using CYNOTIA.Cmn.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Entities;

public class Lot : KeyedBaseEntity
{
   public Lot()
   {
      Uid = Guid.CreateVersion7();
      LotNumber = string.Empty;
      Inventories = new List<Inventory>();
   }

   public Guid Uid { get; set; }

   public string LotNumber { get; set; }
   /// <summary>
   /// Stays null for lots that do not expire, or when no expiration date was assigned.
   /// </summary>
   public DateTime? ExpirationDate { get; set; }
   public List<Inventory> Inventories { get; set; }
}
