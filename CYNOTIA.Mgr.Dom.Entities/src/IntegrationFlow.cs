/*
 * Describes one flow inside an integration definition: its key, names, whether it is enabled, and
 * its trigger type kept as free text.
 */
using System;
using CYNOTIA.Cmn.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Entities;

public class IntegrationFlow : UniqueKeyedBaseEntity
{
   public IntegrationFlow()
   {
      Key = string.Empty;
      DisplayName = string.Empty;
      TriggerType = string.Empty;
      // Suppresses the nullable warning only; the parent reference stays null until it is assigned
      // or loaded.
      IntegrationDefinition = null!;
   }

   public string Key { get; set; }

   public string DisplayName { get; set; }

   public string? Description { get; set; }

   /// <summary>
   /// Holds a plain string rather than an enum, so any text is accepted and an unset flow carries
   /// an empty string.
   /// </summary>
   public string TriggerType { get; set; }

   public bool IsEnabled { get; set; }

   // Foreign key to the parent definition.
   public Guid IntegrationDefinitionId { get; set; }
   public IntegrationDefinition IntegrationDefinition { get; set; }
}
