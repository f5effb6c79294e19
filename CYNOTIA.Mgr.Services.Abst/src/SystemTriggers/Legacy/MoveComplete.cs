/*
 * Legacy record of one inventory move. It gives item identity and custom fields, quantity and unit
 * of measure, source and target location with their types and areas, and the user, device, lot and
 * reason code.
 */
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy
{
    public class MoveComplete
    {
        public string ItemNumber { get; set; }
        public string ItemDescription { get; set; }
        public string ItemCustomField1 { get; set; }
        public string ItemCustomField2 { get; set; }
        public string ItemCustomField3 { get; set; }
        public string ItemCustomField4 { get; set; }
        public string ItemExternalId { get; set; }
        public int Quantity { get; set; }
        public UOM UOM { get; set; }
        public string FromLocation { get; set; }
        public LocationType FromLocationType { get; set; }
        public string ToLocation { get; set; }
        public LocationType ToLocationType { get; set; }
        public string FromArea { get; set; }
        public string ToArea { get; set; }
        public string User { get; set; }
        public string UserExternalId { get; set; }
        public string Device { get; set; }
        /// <summary>
        /// ProductionDate is the only nullable value type here. Every string is null until set,
        /// while Quantity and the enum fields default to zero.
        /// </summary>
        public DateTime? ProductionDate { get; set; }
        public string ReasonCode { get; set; }
        public string Notes { get; set; }
        public string Lot { get; set; }
        public string ClientCode { get; set; }
    }
}
