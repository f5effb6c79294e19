/*
 * Request for empty putaway locations for an item. OriginLocation is a name string that starts
 * empty, and SelectionType defaults to its zero-valued member.
 */
using CYNOTIA.Mgr.Services.Replenishment.Enums;

namespace CYNOTIA.Mgr.Services.Replenishment.Models;

public class GetEmptyPutawayLocations
{
    public GetEmptyPutawayLocations()
    {
        OriginLocation = string.Empty;
    }

	public int UserId { get; set; }

	public int ItemId { get; set; }

    public string OriginLocation { get; set; }

    public ReplenPutawayEmptyLocationSelectionType SelectionType { get; set; }
}
