using CYNOTIA.Cmn.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Entities;

/// <summary>
///     Serial
/// </summary>
public class Serial : KeyedBaseEntity
{
    public Serial()
    {
        // Version 7 Guid, so ordering by Uid follows creation time.
        Uid = Guid.CreateVersion7();
        SerialNumber = string.Empty;
    }

    public Guid Uid { get; set; }
    public string SerialNumber { get; set; } // Not Nullable

    /// <summary>
    /// Cleared once the item is picked or shorted, but the serial and its age stay on record.
    /// </summary>
    public int? InventoryId { get; set; } // This will be nullable because we need the age to persist through pick/short "end states"
    public Inventory? Inventory { get; set; }
}
