/*
 * Join entity linking a user to a zone, with a Sequence number defaulting to 1. It also gets a
 * time-ordered version 7 Guid, generated at construction, alongside its integer key.
 */
using CYNOTIA.Cmn.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Entities;

public class UserZone : KeyedBaseEntity
{
    public UserZone() : base()
    {
        this.Uid = Guid.CreateVersion7();
        this.Sequence = 1;
        this.User = null;
        this.Zone = null;
    }

    public Guid Uid { get; set; }
    public int Sequence { get; set; }
    public int UserId { get; set; }
    public User User { get; set; }
    public int ZoneId { get; set; }
    public Zone Zone { get; set; }
}
