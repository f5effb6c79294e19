/*
 * Request naming a replacement location and a split flag for pick ticket lines, each identified by
 * ticket, item, optional current location and optional line.
 */
namespace CYNOTIA.Mgr.Services.Picking.Models;

public class PickExceptionOverrideLocationRequest
{
    public int? LocationId { get; set; }

    public bool SplitPickPartialPicks { get; set; } = false;
    public List<PickExceptionLine>? PickExceptionLines { get; set; }
}

public class PickExceptionLine
{
    public Guid PickTicketId { get; set; }
    public int ItemId { get; set; }
    public int? CurrentLocationId { get; set; }
    public Guid? LineId { get; set; }
}
