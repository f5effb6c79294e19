using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Cmn.Dom.Entities.ValueObjects;

namespace CYNOTIA.Mgr.Dom.Entities.Vendors;

/// <summary>
/// A supplier of inventory. Items are mapped to vendors via <see cref="VendorItem"/> rows.
/// </summary>
public class Vendor : UniqueKeyedBaseEntity
{
    /// <summary>
    /// New vendors start active, priced in USD, with empty name and code.
    /// </summary>
    public Vendor()
    {
        this.Name = string.Empty;
        this.Code = string.Empty;
        this.VendorItems = new List<VendorItem>();
        // Lines without their own currency fall back to this value, so changing the default
        // changes how those lines are priced.
        this.Currency = "USD";
        this.IsActive = true;
    }

    public string Name { get; set; }

    /// <summary>Buyer-assigned code or merged VendorCode+Site.</summary>
    public string Code { get; set; }

    public bool IsActive { get; set; }

    public string AddressLine1 { get; set; }
    public string AddressLine2 { get; set; }
    public string AddressLine3 { get; set; }
    public string City { get; set; }
    public string StateOrRegion { get; set; }
    public string PostalCode { get; set; }
    public string CountryCode { get; set; }

    public string ContactName { get; set; }
    public string ContactEmail { get; set; }
    public string ContactPhone { get; set; }

    /// <summary>Human-entered terms (e.g. "Net 30").</summary>
    public string PaymentTerms { get; set; }

    /// <summary>Optional numeric due days for import readers.</summary>
    public int? PaymentTermsDays { get; set; }

    /// <summary>ISO currency code used when a line has no explicit currency.</summary>
    public string Currency { get; set; }

    /// <summary>
    /// Used only when a VendorItem has no LeadTimeDaysOverride; for example, an override of 5 wins
    /// over a default of 14.
    /// </summary>
    public int DefaultLeadTimeDays { get; set; }

    /// <summary>
    /// Has no default and stays null until it is set.
    /// </summary>
    public Money MinimumOrderValue { get; set; }
    public List<VendorItem> VendorItems { get; set; }
}
