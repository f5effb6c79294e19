/*
 * Forms the root of an integration: a definition owns its app connections, data connections and
 * flows, and each child points back through an IntegrationDefinitionId key. It also tracks
 * provisioning progress as a status plus a separate error text.
 */
using System.Collections.Generic;
using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;

// A specific integration workflow.

namespace CYNOTIA.Mgr.Dom.Entities;

public class IntegrationDefinition : UniqueKeyedBaseEntity
{
   /// <summary>
   /// Starts every child list as an empty, non-null list, so callers can add to a new definition or
   /// enumerate it without null checks.
   /// </summary>
   public IntegrationDefinition()
   {
      Key = string.Empty;
      DisplayName = string.Empty;
      AppConnections = new List<IntegrationAppConnection>();
      DataConnections = new List<IntegrationDataConnection>();
      Flows = new List<IntegrationFlow>();
   }

   // Unique per definition.
   public string Key { get; set; }

   public string DisplayName { get; set; }

   public string? Description { get; set; }

   /// <summary>
   /// Stays null until a status is assigned. ProvisioningError is set independently, so updating
   /// one leaves the other unchanged.
   /// </summary>
   public IntegrationProvisioningStatus? ProvisioningStatus { get; set; }

   public string? ProvisioningError { get; set; }

   // List of API connections.
   public List<IntegrationAppConnection> AppConnections { get; set; }

   // List of data/stream connections.
   public List<IntegrationDataConnection> DataConnections { get; set; }

   // List of integration flows.
   public List<IntegrationFlow> Flows { get; set; }
}
