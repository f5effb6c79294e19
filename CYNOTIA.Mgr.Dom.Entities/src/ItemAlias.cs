/*
 * Holds an alternate item value that can be shared by several items. It forms the other side of
 * ItemMaster.ItemAliases.
 */
using System;
using System.Collections.Generic;
using CYNOTIA.Cmn.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Entities;

public class ItemAlias : KeyedBaseEntity
{
   public ItemAlias()
   {
      Uid = Guid.CreateVersion7();
      Value = string.Empty;
      // Starts empty and non-null, so an alias with no items enumerates as zero elements.
      ItemMasters = new List<ItemMaster>();
   }

   public Guid Uid { get; set; }

   public string Value { get; set; }

   public List<ItemMaster> ItemMasters { get; set; }
}
