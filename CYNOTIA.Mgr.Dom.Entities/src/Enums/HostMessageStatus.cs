namespace CYNOTIA.Mgr.Dom.Entities.Enums;

//new host trigger status
public enum HostMessageStatus
{
    /// <summary>
    /// None is zero, so a record with no status set is neither read nor unread.
    /// </summary>
    None,
    Unread,
    Read
}
