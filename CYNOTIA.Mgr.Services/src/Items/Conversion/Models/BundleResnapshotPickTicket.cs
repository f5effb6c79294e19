/*
 * Identifies one pick ticket and its order, by id and by display number.
 */
namespace CYNOTIA.Mgr.Services.Items.Conversion.Models;


public sealed class BundleResnapshotPickTicket
{
    public Guid PickTicketId { get; set; }

    public Guid OrderId { get; set; }

    public string PickTicketNumber { get; set; } = string.Empty;

    public string OrderNumber { get; set; } = string.Empty;
}
