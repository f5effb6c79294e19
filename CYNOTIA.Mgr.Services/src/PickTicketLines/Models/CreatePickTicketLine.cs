/*
 * Holds input for a new pick ticket line: id, quantity, optional device and pick location.
 */
using System;

namespace CYNOTIA.Mgr.Services.PickTicketLines.Models;

public sealed class CreatePickTicketLine
{
    public Guid LineId { get; set; }
    public int Quantity { get; set; }
    public int? DeviceId { get; set; }
    public int? PickLocationId { get; set; }
}
