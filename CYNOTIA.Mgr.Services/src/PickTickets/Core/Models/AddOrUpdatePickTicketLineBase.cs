namespace CYNOTIA.Mgr.Services.PickTickets.Core.Models;

/// <summary>
/// Written for the create and update line models (not shipped): the quantity every pick ticket
/// line request carries.
/// </summary>
public abstract class AddOrUpdatePickTicketLineBase
{
    public int Quantity { get; set; }
}
