/*
 * Carries the same properties as ReplenishmentPickComplete, so values can be copied field by field
 * between the two; LocationType is the domain enum, not a string as in PoPutaway.
 */
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy
{
    public class ReplenishmentPutComplete
    {
        public string ItemNumber { get; set; }
        public string ItemDescription { get; set; }
        public string ItemCustomField1 { get; set; }
        public string ItemCustomField2 { get; set; }
        public string ItemCustomField3 { get; set; }
        public string ItemCustomField4 { get; set; }
        public string ItemExternalId { get; set; }
        public string Location { get; set; }
        public LocationType LocationType { get; set; }
        public string Area { get; set; }
        /// <summary>
        /// An int paired with UOM, which defaults to 0 when unset.
        /// </summary>
        public int Quantity { get; set; }
        public UOM UOM { get; set; }
        public string User { get; set; }
        public string UserExternalId { get; set; }
        public string Device { get; set; }
    }
}
