/*
 * Holds edits for an existing pick ticket line found by Id: quantity, pick location, device and
 * notes.
 */
using System;

namespace CYNOTIA.Mgr.Services.PickTicketLines.Models;

public class UpdatePickTicketLine
{
    public Guid Id { get; set; }
    public int Quantity { get; set; }
    public int? PickLocationId { get; set; }
    public int? DeviceId { get; set; }
    public string? Notes { get; set; }

}
