using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.Abst.SystemTriggers
{
    /// <summary>
    /// Receipt of purchase order stock, in the shape of the other inventory payloads plus the PO
    /// number and line.
    /// </summary>
    [HostTriggerPayload(HostTriggerType.PurchaseOrderReceive)]
    public class PurchaseOrderReceive
    {
        public Guid ItemId { get; set; }
        public string ItemNumber { get; set; } = string.Empty;
        public int Quantity { get; set; }
        public string? LotNumber { get; set; }
        public string? SerialNumber { get; set; }
        public string? LocationName { get; set; }
        public Guid? LocationId { get; set; }
        public string? ZoneName { get; set; }
        public Guid? ZoneId { get; set; }
        public string? FacilityName { get; set; }
        public Guid? FacilityId { get; set; }
        public string? PoNumber { get; set; }
        public int PoLineNumber { get; set; }
    }

    /// <summary>
    /// Putaway of received purchase order stock; same shape as <see cref="PurchaseOrderReceive"/>.
    /// </summary>
    [HostTriggerPayload(HostTriggerType.PurchaseOrderPutaway)]
    public class PurchaseOrderPutaway
    {
        public Guid ItemId { get; set; }
        public string ItemNumber { get; set; } = string.Empty;
        public int Quantity { get; set; }
        public string? LotNumber { get; set; }
        public string? SerialNumber { get; set; }
        public string? LocationName { get; set; }
        public Guid? LocationId { get; set; }
        public string? ZoneName { get; set; }
        public Guid? ZoneId { get; set; }
        public string? FacilityName { get; set; }
        public Guid? FacilityId { get; set; }
        public string? PoNumber { get; set; }
        public int PoLineNumber { get; set; }
    }
}
