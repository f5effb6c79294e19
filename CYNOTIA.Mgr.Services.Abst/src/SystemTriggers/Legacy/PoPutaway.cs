/*
 * Describes a Po line at putaway: item identity and item custom fields, quantity with UOM,
 * optional lot, serial, location and area, who did it and on which device, and Po-level type and
 * custom fields.
 */
using System;

namespace CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy
{
    public class PoPutaway
    {
        public string PoNumber { get; set; }
        public string BolNumber { get; set; }
        public int LineNumber { get; set; }
        public string ItemNumber { get; set; }
        public string ItemDescription { get; set; }
        public string ItemCustomField1 { get; set; }
        public string ItemCustomField2 { get; set; }
        public string ItemCustomField3 { get; set; }
        public string ItemCustomField4 { get; set; }
        public string ItemHostId { get; set; }
        public int Quantity { get; set; }
        public CYNOTIA.Mgr.Dom.Entities.Enums.UOM UOM { get; set; }
        /// <summary>
        /// From here on most fields are marked nullable, so consumers should expect null for lot,
        /// serial, location, user, device and host ids.
        /// </summary>
        public string? LotNumber { get; set; }
        public string? SerialNumber { get; set; }
        public string? Location { get; set; }
        /// <summary>
        /// LocationType here is a plain string, unlike the LocationType enum used by PullComplete
        /// and PutComplete.
        /// </summary>
        public string? LocationType { get; set; }
        public string? Area { get; set; }
        public string? User { get; set; }
        public string? Device { get; set; }
        public DateTime? ProductionDate { get; set; }
        public string? HostId { get; set; }
        public string? PoHostId { get; set; }
        public CYNOTIA.Mgr.Dom.Entities.Enums.PoHeaderType PoType { get; set; }
        public string? CustomField1 { get; set; }
        public string? CustomField2 { get; set; }
        public string? CustomField3 { get; set; }
        public string? CustomField4 { get; set; }
        public DateTime? CustomField5 { get; set; }
        public string? ClientCode { get; set; }
    }
}
