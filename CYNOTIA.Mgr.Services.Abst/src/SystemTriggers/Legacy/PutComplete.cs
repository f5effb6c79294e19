/*
 * Records an item quantity at a location with the same fields as PullComplete, plus
 * LocationPickZone, PoNumber, Lot and ProductionDate.
 */
using System;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy
{
    public class PutComplete
    {
        public string ItemNumber { get; set; }
        public string ItemDescription { get; set; }
        public string ItemCustomField1 { get; set; }
        public string ItemCustomField2 { get; set; }
        public string ItemCustomField3 { get; set; }
        public string ItemCustomField4 { get; set; }
        public string ItemExternalId { get; set; }
        public string Location { get; set; }
        public string DisplayLocation { get; set; }
        public string LocationPickZone { get; set; }
        public LocationType LocationType { get; set; }
        public string Area { get; set; }
        public int Quantity { get; set; }
        public UOM UOM { get; set; }
        public string PoNumber { get; set; }
        public string User { get; set; }
        public string UserExternalId { get; set; }
        public string Device { get; set; }
        /// <summary>
        /// ReasonCode and Notes are optional, as in PullComplete.
        /// </summary>
        public string? ReasonCode { get; set; }
        public string? Notes { get; set; }
        public string Lot { get; set; }
        /// <summary>
        /// Nullable, so a record may carry a lot without a production date.
        /// </summary>
        public DateTime? ProductionDate { get; set; }
        /// <summary>
        /// Declared non-nullable here, while PullComplete declares ClientCode nullable.
        /// </summary>
        public string ClientCode { get; set; }
    }
}
