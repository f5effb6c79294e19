/*
 * Carries optional source and destination lot ids plus a lot-tracked flag.
 */
namespace CYNOTIA.Mgr.Services.Inventories.Core.Models;

public class MoveInventoryPreparation
{
    public int? SrcLotId { get; set; }
    public int? DstLotId { get; set; }
    public bool LotTracked { get; set; }
}
