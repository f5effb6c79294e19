/*
 * A consolidation line whose constructor fixes its type to Fulfillable and adds packing state: an
 * active flag, status, packer, start and completion times, and lists of packs and shipping package
 * items that start empty.
 */
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

public class FulfillableConsolidationLine : PickTicketConsolidationLine
{
    public FulfillableConsolidationLine()
    {
        Type = PickTicketConsolidationLineType.Fulfillable;
        Packs = [];
        ShippingPackageItems = [];
    }

    public bool PackActive { get; set; }

    public PackStatus PackStatus { get; set; }

    public string? PackedBy { get; set; }

    public string? ExternalId { get; set; }

    public DateTime? PackingStartedUtc { get; set; }

    public DateTime? PackingCompletedUtc { get; set; }

    public List<Pack> Packs { get; set; }

    public List<ShippingPackageItem> ShippingPackageItems { get; set; }
}
