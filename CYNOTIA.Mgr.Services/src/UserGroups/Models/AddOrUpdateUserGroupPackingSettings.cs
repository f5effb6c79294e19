/*
 * Packing flags for a user-group request, plus two enum-typed choices from the Dom.Entities.Enums
 * namespace that this using brings in. Unset bools are false, and unset enums take their zero
 * value.
 */
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.UserGroups.Models;

/// <summary>
/// Data carrier for the packing-related portion of the UserGroup command.
/// </summary>
public class AddOrUpdateUserGroupPackingSettings
{
    public bool EnablePackingApp { get; set; }
    public bool EnableAutoPackAll { get; set; }
    public bool ForceShowOrderNotes { get; set; }
    public bool RequireBoxTypeSelection { get; set; }
    public bool DisableBoxAutoCreation { get; set; }
    public bool EnableCloseAll { get; set; }
    public bool EnablePackAll { get; set; }
    /// <summary>
    /// Separate from the EnableAutoPackAll and EnablePackAll flags, and set independently of them.
    /// If unset, it holds the zero value of AutoPackTriggerType.
    /// </summary>
    public AutoPackTriggerType AutoPackTrigger { get; set; }
    public bool CloseOnPackAll { get; set; }
    public bool EnableCloseAllOnCompartmentAdvancement { get; set; }
    public bool DisallowBoxReopening { get; set; }
    public bool RequireScanEach { get; set; }
    public bool EnableRapidScan { get; set; }
    public bool AllowTapSelection { get; set; }
    public bool AllowShortPacking { get; set; }
    public bool RequireLot { get; set; }
    public bool RequireSerial { get; set; }
    public bool EnableAutoPrint { get; set; }
    /// <summary>
    /// Kept alongside EnableAutoPrint but not tied to it. It defaults to the zero value of
    /// PackingAutoPrintTrigger.
    /// </summary>
    public PackingAutoPrintTrigger AutoPrintTrigger { get; set; }
}
