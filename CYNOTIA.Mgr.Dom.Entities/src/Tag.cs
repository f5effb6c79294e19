/*
 * Holds a single text value, which starts as an empty string rather than null.
 */
using CYNOTIA.Cmn.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Entities;

public class Tag : UniqueKeyedBaseEntity
{
    public string Value { get; set; }

    public Tag()
    {
        Value = string.Empty;
    }
}
