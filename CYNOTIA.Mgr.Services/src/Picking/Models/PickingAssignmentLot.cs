/*
 * Lot id and number, with expiration and creation times as text; each string defaults to empty.
 */
namespace CYNOTIA.Mgr.Services.Picking.Models;

public class PickingAssignmentLot
{
    public int Id { get; set; }
    public string LotNumber { get; set; } = string.Empty;
    public string LotExpirationDateTime { get; set; } = string.Empty;
    public string LotCreatedDateTime { get; set; } = string.Empty;
}
