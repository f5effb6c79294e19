/*
 * A mutable request model with optional ids, flags and a zone list, whose constructor sets
 * defaults so that callers fill in only what they need.
 */
namespace CYNOTIA.Mgr.Services.Picking.Models;

public class ResolvePickingOrder {
  /// <summary>
  /// After construction, PickTicketNumber is empty rather than null, ZoneIds is an empty list, and
  /// SessionMode starts at Both, so readers need no null checks unless a caller assigns null later.
  /// </summary>
  public ResolvePickingOrder() {
    PickTicketNumber = string.Empty;
    AssignByCartType = false;
    ZoneIds = new();
    SessionMode = Enums.PickSessionMode.Both;
  }

  public bool LockToCart { get; set; }

  public int? CartId { get; set; }

  public int? DeviceId { get; set; }

  public Guid? BatchId { get; set; }

  public Guid? PickTicketId { get; set; }

  public string PickTicketNumber { get; set; }

  public bool GetAssignedOrders { get; set; }

  public bool RefreshPickedOrder { get; set; }

  public bool AssignByCartType { get; set; }

  public bool ApplyAutoAssignFilters { get; set; }

  public Guid FacilityId { get; set; }

  public int? UserGroupId { get; set; }

  public bool EnableAssemblyApp { get; set; }

  public Enums.PickSessionMode SessionMode { get; set; }

  public List<int> ZoneIds { get; set; }
}
