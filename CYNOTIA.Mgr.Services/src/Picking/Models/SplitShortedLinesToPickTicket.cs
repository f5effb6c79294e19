/*
 * Input for moving selected lines into a pick ticket, carrying user, device, optional cart, line
 * ids and two caller-supplied callbacks.
 */
namespace CYNOTIA.Mgr.Services.Picking.Models;

public class SplitShortedLinesToPickTicket {
  public SplitShortedLinesToPickTicket() {
    LineIds = new();
  }

  public int UserId { get; set; }

  public int DeviceId { get; set; }

  public int? CartId { get; set; }

  public List<Guid> LineIds { get; set; }

  public Action<Guid> PickTicketCompleteHostTrigger { get; set; }

  public Action<Guid, string> BatchCompleteHostTrigger { get; set; }
}
