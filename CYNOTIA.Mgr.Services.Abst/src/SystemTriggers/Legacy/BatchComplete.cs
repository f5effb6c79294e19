/*
 * Legacy batch completion record holding batch metadata and the orders completed in it, each an
 * OrderComplete with its own pick lines.
 */
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy
{
    public class BatchComplete
    {
        /// <summary>
        /// Presets only BatchNumber, CompletedDateTime and Orders. CreateDateTime stays
        /// DateTime.MinValue, and Notes and Zone stay null unless assigned.
        /// </summary>
        public BatchComplete()
        {
            BatchNumber = string.Empty;
            CompletedDateTime = DateTime.UtcNow;
            Orders = new List<OrderComplete>();
        }

        public string BatchNumber { get; set; }

        public BatchType BatchType { get; set; }

        public DateTime CreateDateTime { get; set; }

        public string Notes { get; set; }

        public string Zone { get; set; }

        public DateTime CompletedDateTime { get; set; }

        public List<OrderComplete> Orders { get; set; }
    }
}
