/*
 * Pairs an inventory record's location, item, available lots and quantity; the constructor fills
 * Location, leaving Item and AvailableLots null.
 */
namespace CYNOTIA.Mgr.Services.Shared.Models;

public class PickTicketInventory
{
    public PickTicketInventory() { Location = new PickTicketLocation(); }

    public int Id { get; set; }
    public PickTicketLocation Location { get; set; }
    public FulfillmentItem Item { get; set; }
    public IEnumerable<ServiceLot> AvailableLots { get; set; }
    public int Quantity { get; set; }
}
