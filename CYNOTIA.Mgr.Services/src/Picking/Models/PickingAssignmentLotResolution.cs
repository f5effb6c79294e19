/*
 * Resolved lot plus flags telling whether it is newly tracked and whether its number is valid.
 */
namespace CYNOTIA.Mgr.Services.Picking.Models;

public class PickingAssignmentLotResolution
{
    public bool NewlyTrackedLot { get; set; }
    public Mgr.Services.Picking.Models.PickingAssignmentLot Lot { get; set; }
    public bool LotNumberIsValid { get; set; }
}
