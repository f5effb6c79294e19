using System;
using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;

// A data-stream connection an integration definition can subscribe to.

namespace CYNOTIA.Mgr.Dom.Entities;

public class IntegrationDataConnection : UniqueKeyedBaseEntity
{
   /// <summary>
   /// Non-nullable members are seeded here; the definition navigation is null-forgiven and must be
   /// loaded before access.
   /// </summary>
   public IntegrationDataConnection()
   {
      Name = string.Empty;
      IntegrationDefinition = null!;
   }

   public string Name { get; set; }

   /// <summary>
   /// A disabled connection stays stored with its credential and configuration flags intact.
   /// </summary>
   public bool IsEnabled { get; set; }

   public DataConnectionType Type { get; set; }

   // Set when a credential has been stored on the
   // `<definition.Key>.<platformDataConnectionKey>` actor.
   public bool HasAuthCredentials { get; set; }

   // Set when a configuration document has been stored on that actor.
   public bool HasConfiguration { get; set; }

   // Foreign key to the parent definition.
   public Guid IntegrationDefinitionId { get; set; }
   public IntegrationDefinition IntegrationDefinition { get; set; }
}
