/*
 * Records one picked order line: location and time, quantity and unit, cart and batch, user and
 * device, plus lot and serial entries in Details.
 */
using System;
using System.Collections.Generic;

namespace CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy
{
    public class PickComplete
    {
        /// <summary>
        /// Details starts as an empty list so entries can be added without a null check; the other
        /// reference properties start null.
        /// </summary>
        public PickComplete() {
            Details = new List<PickCompleteDetail>();
        }
        public string OrderNumber { get; set; }
        public int LineNumber { get; set; }
        public string OrderExternalId { get; set; }
        public string ItemNumber { get; set; }
        public string LineNote { get; set; }
        public string PickLocation { get; set; }
        public string PickLoactionArea { get; set; }
        public DateTime PickedDateTime { get; set; }
        public int Quantity { get; set; }
        /// <summary>
        /// Written with its full namespace because this file does not import the enums namespace.
        /// </summary>
        public CYNOTIA.Mgr.Dom.Entities.Enums.UOM UOM { get; set; }
        public string BundleNumber { get; set; }
        public string CartLabel { get; set; }
        public bool HasOverflow { get; set; }
        public string UserId { get; set; }
        public string UserExternalId { get; set; }
        public string Device { get; set; }
        public string BatchName { get; set; }
        public string CartCompartment { get; set; }
        public string CartType { get; set; }
        public string HostId { get; set; }
        public string ClientCode { get; set; }
        public List<PickCompleteDetail> Details { get; set; }
    }
}
