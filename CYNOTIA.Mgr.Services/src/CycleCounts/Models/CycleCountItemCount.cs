/*
 * Holds the counted quantity for one item, with optional lot details whose strings start empty.
 */
namespace CYNOTIA.Mgr.Services.CycleCounts.Models;

public class CycleCountItemCount
{
    public int ItemId { get; set; }
    public bool RequireLotNumber { get; set; }

    public int QtyCounted { get; set; }

    /// <summary>
    /// Nullable, so a missing original quantity stays distinct from zero.
    /// </summary>
    public int? OriginalQty { get; set; }

    public int? LotId { get; set; }
    public string LotNumber { get; set; }
    public string LotExpirationDate { get; set; }

    public CycleCountItemCount()
    {
        LotNumber = string.Empty;
        LotExpirationDate = string.Empty;
    }
}
