using CYNOTIA.Cmn.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Entities;

/// <summary>
/// PackOne settings share names with the packing settings but are stored separately, so changing
/// one never changes the other.
/// </summary>
public class UserGroupPackOneSettings : BaseEntity
{
    /// <summary>
    /// Whether packone is enabled for this group.
    /// </summary>
    public bool EnablePackOneApp { get; set; }

    /// <summary>
    /// Whether to show any Order Notes or Alerts before attempting to pack an order.
    /// </summary>
    public bool ForceShowOrderNotes { get; set; }

    /// <summary>
    /// Whether to prompt the user to select a box for new assemblies.
    /// </summary>
    public bool RequireBoxTypeSelection { get; set; }

    /// <summary>
    /// Whether to allow tap-based selection for packing.
    /// </summary>
    public bool AllowTapSelection { get; set; }

    /// <summary>
    /// Whether to allow packing less than the expected quantity.
    /// </summary>
    public bool AllowShortPacking { get; set; }

    /// <summary>
    /// Whether to allow pack one users to remove assembly items from associated orders.
    /// </summary>
    public bool AllowOrderUnpacking { get; set; }

    /// <summary>
    /// Whether to allow batch removal of previously produced assemblies.
    /// </summary>
    public bool AllowBatchRemoval { get; set; }

    /// <summary>
    /// Whether item or caryon @PackOneSubject.SingularLwr requires scanning the LOT.
    /// </summary>
    public bool RequireLot { get; set; }

    /// <summary>
    /// Whether item or caryon @PackOneSubject.SingularLwr requires scanning the serial.
    /// </summary>
    public bool RequireSerial { get; set; }

    /// <summary>
    /// Whether to automatically print the certificate after packing.
    /// </summary>
    public bool EnableAutoPrint { get; set; }
}
