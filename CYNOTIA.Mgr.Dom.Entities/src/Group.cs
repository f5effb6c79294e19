/*
 * Holds a named set of switches for handheld workflows. They cover picking, verifying, receiving,
 * putaway, slotting, cycle counting, packing, replenishment, staging and cell picking, plus a
 * reason-code mode. Users belong to a group through the Users collection, which the constructor
 * sets to an empty HashSet along with an empty name. Every bool flag starts false, so a new group
 * has nothing switched on until each flag is set.
 */
using CYNOTIA.Mgr.Dom.Entities.Abstract;

namespace CYNOTIA.Mgr.Dom.Entities;

/// <summary>
/// The Obsolete attribute makes each reference to this type raise a compiler warning.
/// </summary>
[Obsolete("This is used for WMS Fusion only and will be going away after the app transition.")]
public class Group : LegacyEntity
{
    public Group()
    {
        Name = string.Empty;
        Users = new HashSet<User>();
    }

    public string Name { get; set; }

    /// <summary>
    /// No rule in this type ties one flag to another. Any combination can be stored, for example
    /// ForceShowNotes set while ShowNotes is clear.
    /// </summary>
    public bool VerifyLocation { get; set; }
    public bool VerifyItem { get; set; }
    public bool VerifyQuantity { get; set; }
    public bool VerifyCartCompartment { get; set; }
    public bool AutoNextPick { get; set; }
    public bool AutoNextReplenishment { get; set; }
    public bool AllowPickFromReplenishmentLocation { get; set; }
    public bool ShowNotes { get; set; }
    public bool ForceShowNotes { get; set; }
    public bool SwapDescriptionNotes { get; set; }
    public bool SwipeVsScan { get; set; }
    public bool AllowOverPick { get; set; }
    public bool AllowVerifyAll { get; set; }
    public bool DoCartPicking { get; set; }
    public bool AutoCompleteOnVerify { get; set; }
    public bool EnterPickOrder { get; set; }
    public bool BatchPicksBeforePuts { get; set; }

    /// <summary>
    /// These are scan and verification rules for item and lot checks, receiving and putaway.
    /// </summary>
    public bool ForceVerifyItemScan { get; set; }
    public bool ForceVerifyLotScan { get; set; }
    public bool HideExpectedReceiveQuantity { get; set; }
    public bool SlottingDefaultQuantity { get; set; }
    public bool ForceReceiveItemScan { get; set; }
    public bool ReceiveToStorage { get; set; }
    public bool VerifyPutawayItem { get; set; }

    /// <summary>
    /// These are slotting and location permissions, one flag per operation.
    /// </summary>
    public bool AllowSlottingPut { get; set; }
    public bool AllowSlottingPull { get; set; }
    public bool AllowSlottingMove { get; set; }
    public bool AllowLocationMove { get; set; }
    public bool AllowLocationLookup { get; set; }
    public bool AllowSlottingBulkMove { get; set; }
    public bool RestrictSlottingZoneMove { get; set; }

    public bool HideCycleCountQuantity { get; set; }

    public bool ScanCycleCount { get; set; }

    public bool ScanItemPacking { get; set; }
    public bool CompleteOnPackAll { get; set; }
    public bool PackingCloseAll { get; set; }

    public bool PickShowInventoryReturn { get; set; }

    public bool AllowPickLocationOverride { get; set; }

    public bool AllowBatchPickSkip { get; set; }

    public bool RequirePONumber { get; set; }

    public bool AllowStageSinglePick { get; set; }

    public bool AllowStageBatchPick { get; set; }

    public bool AllowStagePacking { get; set; }

    public bool AllowStagePrePacking { get; set; }

    public bool RecordLPNOnVerify { get; set; }

    public bool CycleCountDisplayCase { get; set; }

    public bool ManageInventoryDisplayCase { get; set; }

    public bool ReplenishmentDisplayCase { get; set; }

    public bool AllowConvertToEaches { get; set; }

    public bool ShowWeightCalcButton { get; set; }

    public bool CartTypeSelection { get; set; }

    public bool SingleQtyPut { get; set; }

    public bool EnablePutCompleteScan { get; set; }

    public bool PutawayVerifyHomeLocationScan { get; set; }
    public bool ReceiveSingleQtyScan { get; set; }

    public bool SinglePickQtyDisable { get; set; }

    public bool EnablePackAll { get; set; }
    public bool PutReasonCodes { get; set; }
    public bool PullReasonCodes { get; set; }
    public bool MovesReasonCodes { get; set; }
    public bool PutawaysByCart { get; set; }

    /// <summary>
    /// This is the only setting here besides Name that is not a bool. As a non-nullable enum, it
    /// starts at its zero value, whichever ReasonCodeMode member that is.
    /// </summary>
    public Enums.ReasonCodeMode ReasonCodeMode { get; set; }

    public bool ShowAllBatchLines { get; set; }

    public bool RestrictInventoryAdjustmentsByArea { get; set; }

    /// <summary>
    /// These are packing rules for box selection, box weight, notes and scans, followed by
    /// cell-pick options.
    /// </summary>
    public bool PackOneBoxSelection { get; set; }
    public bool VerifyBoxSelection { get; set; }
    public bool PackingBoxSelection { get; set; }
    public bool PackingVerifyBoxWeight { get; set; }
    public bool ForceShowNotesPacking { get; set; }
    public bool ForceShowNotesVerify { get; set; }
    public bool ForcePackingScan { get; set; }
    public bool CellPickAutoNextOrder { get; set; }
    public bool CellPickScanNextOrder { get; set; }
    public bool CellPickForceShowNotes { get; set; }

    public bool CellPickSwapItemDescriptionLineNotes { get; set; }

    public bool CellPickDisableQtyManualEnter { get; set; }

    public bool BlindPoCreateNewItems { get; set; }

    public bool PackingRequireBoxScan { get; set; }

    public bool PackingRequireBoxSelection { get; set; }

    /// <summary>
    /// These are per-workflow switches, grouped at the end. Like every other flag, they default to
    /// false.
    /// </summary>
    public bool EnableSinglePick { get; set; }
    public bool EnableBatchPick { get; set; }
    public bool EnableSpeedCellPick { get; set; }
    public bool EnableCycleCount { get; set; }
    public bool EnablePacking { get; set; }
    public bool EnableReceiving { get; set; }
    public bool EnableVerify { get; set; }
    public bool EnableSlotting { get; set; }
    public bool EnableBatchBuild { get; set; }
    public bool EnablePutaway { get; set; }
    public bool EnableReplenishment { get; set; }
    public bool EnableChaosVerify { get; set; }


    /// <summary>
    /// Many users can share one group. The HashSet stops the same User instance from being added
    /// twice, but it compares by reference unless User overrides equality.
    /// </summary>
    public ICollection<User> Users { get; set; }
}
