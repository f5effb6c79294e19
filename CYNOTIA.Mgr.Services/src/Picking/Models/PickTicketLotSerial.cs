/*
 * Lot or serial detail for a pick; quantity is optional and expiration is kept as text.
 */
namespace CYNOTIA.Mgr.Services.Picking.Models;

public class PickTicketLotSerial
{
    public string LotNumber { get; set; }
    public string SerialNumber { get; set; }
    public int? LotQty { get; set; }
    public string LotExpirationDateTime { get; set; }
}
