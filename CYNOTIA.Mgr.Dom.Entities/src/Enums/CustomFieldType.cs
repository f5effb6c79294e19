namespace CYNOTIA.Mgr.Dom.Entities.Enums;

/// <summary>
/// OrderHeader is zero and the values one and three are not assigned, so a stored 1 or 3 matches no
/// member.
/// </summary>
public enum CustomFieldType
{
    OrderHeader,
    ItemMaster = 2, //yes, 1 is skipped
    Location = 4, //yes, 3 is skipped
    PoHeader = 5,
    PoDetail = 6,
}
