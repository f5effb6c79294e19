using System;
using CYNOTIA.Cmn.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Entities.Vendors;

/// <summary>
/// Links a tenant-catalog <see cref="ItemMaster"/> to a <see cref="Vendor"/> with replenishment terms.
/// </summary>
public class VendorItem : UniqueKeyedBaseEntity
{
    /// <summary>
    /// Case pack and minimum order both start at 1, so an item with no terms set can be ordered one
    /// unit at a time.
    /// </summary>
    public VendorItem()
    {
        this.Vendor = null;
        this.ItemMaster = null;
        this.VendorSku = string.Empty;
        this.CasePackQty = 1;
        this.MinOrderQty = 1;
        this.PriceTiers = new List<VendorItemPriceTier>();
    }

    public Guid VendorId { get; set; }
    public Vendor Vendor { get; set; }

    public int ItemMasterId { get; set; }
    public ItemMaster ItemMaster { get; set; }

    public string VendorSku { get; set; }

    /// <summary>
    /// Keep this at 1 or more; a zero case pack leaves no valid order multiple.
    /// </summary>
    public int CasePackQty { get; set; }
    public int MinOrderQty { get; set; }

    /// <summary>When set, overrides <see cref="Vendor.DefaultLeadTimeDays"/> for this link.</summary>
    public int? LeadTimeDaysOverride { get; set; }

    /// <summary>
    /// Nothing in the entity stops several links for one item from all being preferred.
    /// </summary>
    public bool IsPreferred { get; set; }

    public List<VendorItemPriceTier> PriceTiers { get; set; }
}
