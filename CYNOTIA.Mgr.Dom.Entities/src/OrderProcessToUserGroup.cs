/*
 * A link row that joins an OrderProcess, keyed by Guid, to a UserGroup, keyed by int. Both
 * navigations start as null! until assigned.
 */
using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Abstract;

namespace CYNOTIA.Mgr.Dom.Entities;

public class OrderProcessToUserGroup : UniqueKeyedBaseEntity
{
    public OrderProcessToUserGroup()
    {
        OrderProcess = null!;
        UserGroup = null!;
    }

    public Guid OrderProcessId { get; set; }

    public OrderProcess OrderProcess { get; set; }

    public int UserGroupId { get; set; }

    public UserGroup UserGroup { get; set; }
}
