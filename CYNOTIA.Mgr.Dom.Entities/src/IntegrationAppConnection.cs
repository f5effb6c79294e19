using System;
using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;

// An organization's own connection to the external system.

namespace CYNOTIA.Mgr.Dom.Entities;

public class IntegrationAppConnection : UniqueKeyedBaseEntity
{
   /// <summary>
   /// Strings start empty and the navigation is null-forgiven so non-nullable members satisfy the
   /// compiler; the definition is expected to be loaded or attached before use.
   /// </summary>
   public IntegrationAppConnection()
   {
      Name = string.Empty;
      BaseUrl = string.Empty;
      IntegrationDefinition = null!;
   }

   public string Name { get; set; }

   public string BaseUrl { get; set; }

   /// <summary>
   /// Determines how this connection reaches the external system; BaseUrl may stay empty until
   /// configured.
   /// </summary>
   public IntegrationAppConnectionType Type { get; set; }

   // Set when a credential has been stored on the actor identified by
   // `<definition.Key>.<platformConnectionKey>`. Never holds secrets.
   public bool HasAuthCredentials { get; set; }

   // Set when a configuration document has been stored on that actor.
   public bool HasConfiguration { get; set; }

   // Foreign key to the parent definition.
   public Guid IntegrationDefinitionId { get; set; }
   public IntegrationDefinition IntegrationDefinition { get; set; }
}
