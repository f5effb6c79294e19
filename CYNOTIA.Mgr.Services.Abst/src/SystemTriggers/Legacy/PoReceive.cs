/*
 * Describes a received Po line at a location or cart, with item and Po identifiers, quantity with
 * UOM, optional lot and serial, and two sets of custom fields, one for the receipt and one for the
 * item.
 */
using System;

namespace CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy
{
    public class PoReceive
    {
        public string PoNumber { get; set; }
        public string BolNumber { get; set; }
        public int LineNumber { get; set; }
        public string ItemNumber { get; set; }
        public string ItemDescription { get; set; }
        public int Quantity { get; set; }
        public CYNOTIA.Mgr.Dom.Entities.Enums.UOM UOM { get; set; }
        public string? LotNumber { get; set; }
        public string? SerialNumber { get; set; }
        public string Location { get; set; }
        public string Cart { get; set; }
        public string User { get; set; }
        public string Device { get; set; }
        public string HostId { get; set; }
        public string PoHostId { get; set; }
        public string CustomField1 { get; set; }
        public string CustomField2 { get; set; }
        public string CustomField3 { get; set; }
        public string CustomField4 { get; set; }
        public DateTime? CustomField5 { get; set; }
        /// <summary>
        /// The item-level custom fields mirror the receipt's own, including a nullable DateTime as
        /// the fifth.
        /// </summary>
        public string ItemCustomField1 { get; set; }
        public string ItemCustomField2 { get; set; }
        public string ItemCustomField3 { get; set; }
        public string ItemCustomField4 { get; set; }
        public DateTime? ItemCustomField5 { get; set; }
        public CYNOTIA.Mgr.Dom.Entities.Enums.PoHeaderType PoType { get; set; }
        /// <summary>
        /// A nullable free-form string; this class does not define its format.
        /// </summary>
        public string? Attributes { get; set; }
        public string ClientCode { get; set; }
    }
}
