/*
 * Models a legacy purchase order header. One PoHeader owns many PoDetail lines through PoDetails,
 * and each detail points back by PoHeaderId, with receipts and putaways below it in the same
 * obsolete chain. Optional ids tie the order to an area, facility, device and client. Every use
 * raises an Obsolete compiler warning.
 */
using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

/// <summary>
///     Purchase Order Header
/// </summary>
[Obsolete("Deprecated in favor of new receiving structure. Will be removed in a future version.")]
public class PoHeader : LegacyEntity
{
    public PoHeader()
    {
        PoNumber = string.Empty;
        PoDetails = new HashSet<PoDetail>();
        // CreateDateTime is stamped in UTC when the object is built, so a new order carries a
        // creation time even though the property stays nullable.
        CreateDateTime = DateTime.UtcNow;
    }

    public string PoNumber { get; set; } 

    public string? ClientPoNumber { get; set; }

    public PoHeaderStatus Status { get; set; }

    public PoHeaderType PoType { get; set; }

    public bool BlindPo { get; set; }

    public string? BolNumber { get; set; }

    public string? VendorName { get; set; }

    public string? HostId { get; set; }

    public string? CustomField1 { get; set; }

    public string? CustomField2 { get; set; }

    public string? CustomField3 { get; set; }

    public string? CustomField4 { get; set; }

    public DateTime? CustomField5 { get; set; }

    public DateTime? CreateDateTime { get; set; }

    public DateTime? ExpectedDateTime { get; set; }

    public int? AreaId { get; set; }

    public Area? Area { get; set; }

    public Guid? FacilityId { get; set; }

    public Facility? Facility { get; set; }

    public int? DeviceId { get; set; }

    public Device? Device { get; set; }
    
    public int? ClientId { get; set; }
    public Client? Client { get; set; }

    public ICollection<PoDetail> PoDetails { get; set; }
}
