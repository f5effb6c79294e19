/*
 * Gives a named integration status a state value and an integer Sequence. Names start empty.
 */
using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

public class IntegrationStatus : KeyedBaseEntity
{
   public IntegrationStatus()
   {
      Name = string.Empty;
   }

   public string Name { get; set; }

   public IntegrationStatusState State { get; set; }

   public int Sequence { get; set; }
}
