/*
 * Legacy per-line pick result: item, pick location, picked and expected quantity, and detail rows.
 */
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy
{
    public class FulfillmentPickComplete
    {
        public FulfillmentPickComplete()
        {
            Details = new List<PickCompleteDetail>();
        }

        public int? LineNumber { get; set; }
        
        public string ItemNumber { get; set; }

        public string PickLocation { get; set; }

        /// <summary>
        /// PickedQuantity is a string while ExpectedQuantity is a nullable int, so comparing the
        /// two needs a parse first.
        /// </summary>
        public string PickedQuantity { get; set; }

        public int? ExpectedQuantity { get; set; }

        public List<PickCompleteDetail> Details { get; set; }
    }
}
