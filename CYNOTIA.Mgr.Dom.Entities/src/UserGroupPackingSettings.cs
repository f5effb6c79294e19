using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

/// <summary>
/// Packing flags interact. CloseOnPackAll only matters when pack all runs, and AutoPackTrigger and
/// AutoPrintTrigger take their enum zero value by default.
/// </summary>
public class UserGroupPackingSettings : BaseEntity
{
    /// <summary>
    /// Whether packing is enabled for this group.
    /// </summary>
    public bool EnablePackingApp { get; set; }

    /// <summary>
    /// Whether to automatically select all picked items for packing when users reach the packing screen.
    /// </summary>
    public bool EnableAutoPackAll { get; set; }

    /// <summary>
    /// Whether to show any Order Notes or Alerts before attempting to pack an order.
    /// </summary>
    public bool ForceShowOrderNotes { get; set; }

    /// <summary>
    /// Whether to prompt the user to select the box type for new boxes for certain order types.
    /// </summary>
    public bool RequireBoxTypeSelection { get; set; }

    /// <summary>
    /// Whether to disable automatic box creation for certain order types.
    /// </summary>
    public bool DisableBoxAutoCreation { get; set; }

    /// <summary>
    /// Whether to allow close all button in user interface.
    /// </summary>
    public bool EnableCloseAll { get; set; }

    /// <summary>
    /// Whether to allow Pack All button in user interface.
    /// </summary>
    /// <remarks>Removes potential UI noise in some situations where pack-all-at-seize is desired.</remarks>
    public bool EnablePackAll { get; set; }

    /// <summary>
    /// Whether to close all boxes when 'Pack All' is completed.
    /// </summary>
    public bool CloseOnPackAll { get; set; }

    /// <summary>
    /// What event should trigger an automatic packing of the order without user intervention.
    /// </summary>
    public AutoPackTriggerType AutoPackTrigger { get; set; }

    /// <summary>
    /// Whether to close all boxes when advancing compartments.
    /// </summary>
    public bool EnableCloseAllOnCompartmentAdvancement { get; set; }

    /// <summary>
    /// Whether to disallow the selection of previously closed boxes when packing.
    /// </summary>
    public bool DisallowBoxReopening { get; set; }

    /// <summary>
    /// Whether to require scanning item for each unit when packing.
    /// </summary>
    public bool RequireScanEach { get; set; }

    /// <summary>
    /// Whether to enable automatic 'Pack All' functionality when users scan a correct item and the order is otherwise considered complete
    /// </summary>
    /// <remarks>Functionally similar to EnableAutoPackAll, but it is user initated via the Packing control to allow an override for this setting.</remarks>
    public bool EnableRapidScan { get; set; }

    /// <summary>
    /// Whether to allow tap-based selection for packing.
    /// </summary>
    public bool AllowTapSelection { get; set; }

    /// <summary>
    /// Whether to allow packing less than the expected quantity.
    /// </summary>
    public bool AllowShortPacking { get; set; }

    /// <summary>
    /// Whether item or caryon packing requires scanning the LOT.
    /// </summary>
    public bool RequireLot { get; set; }

    /// <summary>
    /// Whether item or caryon packing requires scanning the serial.
    /// </summary>
    public bool RequireSerial { get; set; }

    /// <summary>
    /// Whether to automatically print packing certificates.
    /// </summary>
    public bool EnableAutoPrint { get; set; }

    /// <summary>
    /// The trigger to automatically print packing certificates.
    /// </summary>
    public PackingAutoPrintTrigger AutoPrintTrigger { get; set; }
}
