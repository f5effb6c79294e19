/*
 * Models a deprecated kit header: an optional number and description, an enabled flag, and its
 * list of component lines.
 */
using System;
using System.Collections.Generic;
using CYNOTIA.Mgr.Dom.Entities.Abstract;

namespace CYNOTIA.Mgr.Dom.Entities;

[Obsolete("Item bundle header for legacy/WMS Fusion order management. Replaced by ItemBom in new order management; will be removed once the WMS Fusion cutover completes.")]
public class KitHeader : LegacyEntity
{
   public KitHeader()
   {
      // Starts empty, so a header with no components still enumerates safely.
      Items = new List<KitItem>();
   }

   public string? KitNumber { get; set; }

   public string? KitDescription { get; set; }

   public bool Enabled { get; set; }

   public List<KitItem> Items { get; set; }
}
