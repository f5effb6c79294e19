/*
 * Reports three counts for a named batch: queued, already printed and already printing. BatchName
 * defaults to empty.
 */
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Shared.Models;

namespace CYNOTIA.Mgr.Services.ZZZLegacy.Models
{
   public class LegacyMassMailQueueResult
    {
        public String BatchName { get; set; } = String.Empty;
        public Int32 Queued { get; set; }  
        public Int32 AlreadyPrinted { get; set; }
        public Int32 AlreadyPrinting { get; set; }
    }
}
