/*
 * Describes one deprecated trigger record: its status, HTTP method, data format, trigger type, a
 * queue name and a URL. It also holds retry settings, and nothing here checks any of them.
 */
using System;
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

[Obsolete("Deprecated in favor of system trigger rewrite. Will be removed in the future.")]
public class HostTrigger : LegacyEntity
{
   public HostTriggerStatus TriggerStatus { get; set; }

   public HostTriggerHttpMethod HttpMethod { get; set; }

   public HostTriggerDataFormat DataFormat { get; set; }

   public HostTriggerType TriggerType { get; set; }

   public string Queue { get; set; }

   public string URL { get; set; }

   public bool EnableRetry { get; set; }

   /// <summary>
   /// Holds no value of its own beyond what is assigned, and it defaults to 0 when unset. Nothing
   /// in this class ties it to EnableRetry.
   /// </summary>
   public int RetryCount { get; set; }

   public int RetryWait { get; set; }
}
