/*
 * Input carrying user and item ids, an origin location name and a selection-type enum value.
 */
using CYNOTIA.Mgr.Services.ZZZLegacy.Enums;

namespace CYNOTIA.Mgr.Services.ZZZLegacy.Models;

public class LegacyGetEmptyPutawayLocations
{
    /// <summary>
    /// OriginLoc starts empty rather than null.
    /// </summary>
    public LegacyGetEmptyPutawayLocations()
    {
        OriginLoc = string.Empty;
    }

    public int UserId { get; set; }
    public int ItemId { get; set; }
    public string OriginLoc { get; set; }
    public LegacyReplenPutEmptyLocSelectionType SelectionType { get; set; }
}
