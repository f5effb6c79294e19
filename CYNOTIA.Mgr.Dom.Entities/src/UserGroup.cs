/*
 * Groups users under shared session and scanning options, and holds one settings object for each
 * warehouse app, from the home screen to bulk inventory moves. It also lists the users in the
 * group and the order processes linked to it.
 */
using CYNOTIA.Cmn.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Entities;

public class UserGroup : KeyedBaseEntity
{
    public Guid Uid { get; set; }
    public string Name { get; set; }

    public bool EnableSessionTimeout { get; set; }
    public decimal InactiveTimeframe { get; set; }
    public int RapidScanDelay { get; set; }

    /// <summary>
    /// All fifteen settings members are required, so constructing a UserGroup with new is a compile
    /// error unless the object initializer sets every one; the constructor does not create them.
    /// </summary>
    public required UserGroupHomeSettings HomeSettings { get; set; }
    public required UserGroupReceivingSettings ReceivingSettings { get; set; }
    public required UserGroupReceivingBlindSettings ReceivingBlindSettings { get; set; }
    public required UserGroupReceivingPutawaySettings ReceivingPutawaySettings { get; set; }
    public required UserGroupPickingSettings PickingSettings { get; set; }
    public required UserGroupPackingSettings PackingSettings { get; set; }
    public required UserGroupPackOneSettings PackOneSettings { get; set; }
    public required UserGroupAssemblySettings AssemblySettings { get; set; }
    public required UserGroupReplenPickSettings ReplenPickSettings { get; set; }
    public required UserGroupReplenPutSettings ReplenPutSettings { get; set; }
    public required UserGroupCycleCountSettings CycleCountSettings { get; set; }
    public required UserGroupInvPullSettings InventoryPullSettings { get; set; }
    public required UserGroupInvPutSettings InventoryPutSettings { get; set; }
    public required UserGroupInvMoveSettings InventoryMoveSettings { get; set; }
    public required UserGroupInvBulkMoveSettings InventoryBulkMoveSettings { get; set; }
    /// <summary>
    /// Users is a HashSet and OrderProcesses is a List; the constructor starts both as empty
    /// collections.
    /// </summary>
    public ICollection<User> Users { get; set; }
    public List<OrderProcessToUserGroup> OrderProcesses { get; set; }

    public UserGroup()
    {
        Uid = Guid.CreateVersion7();
        Name = string.Empty;
        // A new group starts with session timeout off, a zero inactive timeframe and a rapid scan
        // delay of 250.
        EnableSessionTimeout = false;
        InactiveTimeframe = 0;
        RapidScanDelay = 250;
        Users = new HashSet<User>();
        OrderProcesses = [];
    }
}
