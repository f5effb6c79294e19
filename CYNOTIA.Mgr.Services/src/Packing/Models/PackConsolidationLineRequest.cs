/*
 * Describes one packing action on a consolidation line: a quantity, plus lot and serial numbers.
 */
namespace CYNOTIA.Mgr.Services.Packing.Models;

public class PackConsolidationLineRequest
{
    public PackConsolidationLineRequest()
    {
        // Lot and serial numbers start empty rather than null.
        LotNumber = string.Empty;
        SerialNumber = string.Empty;
    }

    public Guid ConsolidationLineId { get; set; }
    public int QuantityToPack { get; set; }
    public string LotNumber { get; set; }
    public string SerialNumber { get; set; }
}
