/*
 * Holds one inventory import row, which names the item and location by text rather than by id; the
 * constructor starts the three required strings as empty rather than null.
 */
using CYNOTIA.Cmn.Converters;

namespace CYNOTIA.Mgr.Services.Inventories.Core.Models;

public class ImportInventory
{
    public ImportInventory()
    {
        ItemNumber = string.Empty;
        Location = string.Empty;
        UpdatedBy = string.Empty;
    }

    public string ItemNumber { get; set; }
    public string Location { get; set; }
    public int Quantity { get; set; }
    public DateTime? ProductionDate { get; set; }
    public string? Notes { get; set; }
    public string? LotNumber { get; set; }
    public string UpdatedBy { get; set; }
}
