/*
 * Request to record one problem pick against a line by device and user, with a reason code and
 * notes.
 */
namespace CYNOTIA.Mgr.Services.Packing.Models;

public class RecordPackingProblemPick()
{
    public int DeviceId { get; set; }
    
    public int UserId { get; set; }

    public int LineId { get; set; }

    public int PickedQuantity { get; set; }

    public int Quantity { get; set; }

    public int ReasonCodeId { get; set; }

    /// <summary>
    /// Starts empty so notes are optional.
    /// </summary>
    public string Notes { get; set; } = string.Empty;
}
