/*
 * Records one LPN operation with its type and status. It can link to a pick ticket line or
 * consolidation line, source and destination LPNs, and a source location. It groups the resulting
 * picks, packs, assembly consumptions and assembly productions, and every list starts empty and
 * non-null.
 */
using System;
using System.Collections.Generic;
using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

public class LpnActivity : UniqueKeyedBaseEntity
{
   public LpnActivity()
   {
      Picks = new List<Pick>();
      Packs = new List<Pack>();
      AssemblyConsumptions = new List<AssemblyConsumption>();
      AssemblyProductions = new List<AssemblyProduction>();
   }

   public LpnActivityType Type { get; set; }
   public LpnActivityStatus Status { get; set; }
   public Guid? PickTicketLineId { get; set; }
   public PickTicketLine? PickTicketLine { get; set; }
   public Guid? PickTicketConsolidationLineId { get; set; }
   public Abstract.PickTicketConsolidationLine? PickTicketConsolidationLine { get; set; }
   public Guid? SourceLpnId { get; set; }
   public Abstract.Lpn? SourceLpn { get; set; }
   /// <summary>
   /// Stored apart from SourceLpn, so it is not derived from the navigation and can be set when
   /// SourceLpnId is null.
   /// </summary>
   public string? SourceLpnNumber { get; set; }
   public Guid? DestinationLpnId { get; set; }
   public Abstract.Lpn? DestinationLpn { get; set; }
   /// <summary>
   /// Like the source number, this is independent of DestinationLpn and may be set without a linked
   /// record.
   /// </summary>
   public string? DestinationLpnNumber { get; set; }
   public int? SourceLocationId { get; set; }
   public Location? SourceLocation { get; set; }

   /// <summary>
   /// The four lists are independent, so one activity may carry entries in several of them at once.
   /// </summary>
   public List<Pick> Picks { get; set; }
   public List<Pack> Packs { get; set; }
   public List<AssemblyConsumption> AssemblyConsumptions { get; set; }
   public List<AssemblyProduction> AssemblyProductions { get; set; }
}
