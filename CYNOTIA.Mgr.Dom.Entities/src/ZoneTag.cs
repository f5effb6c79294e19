/*
 * Join entity pairing a zone (integer key) with a tag (Guid key); both navigations start null.
 */
using CYNOTIA.Cmn.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Entities;

public class ZoneTag : UniqueKeyedBaseEntity
{
    public ZoneTag() : base()
    {
        this.Zone = null;
        this.Tag = null;
    }

    public int ZoneId { get; set; }
    public Zone Zone { get; set; }
    public Guid TagId { get; set; }
    public Tag Tag { get; set; }
}
