/*
 * Joins an item, keyed by an int, to a tag, keyed by a Guid. Both navigation properties are left
 * for loading or assignment.
 */
using System;
using CYNOTIA.Cmn.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Entities;

public class ItemMasterTag : UniqueKeyedBaseEntity
{
   public ItemMasterTag()
   {
      ItemMaster = null!;
      Tag = null!;
   }

   public int ItemMasterId { get; set; }
   public ItemMaster ItemMaster { get; set; }

   public Guid TagId { get; set; }
   public Tag Tag { get; set; }
}
