/*
 * Assigns a user to a facility with a Sequence number that is 1 unless it is set otherwise.
 */
using CYNOTIA.Cmn.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Entities;

public class UserFacility : UniqueKeyedBaseEntity
{
    public int Sequence { get; set; }

    public int UserId { get; set; }
    public User User { get; set; }

    public Guid FacilityId { get; set; }
    public Facility Facility { get; set; }

    public UserFacility()
    {
        Sequence = 1;
        User = null!;
        Facility = null!;
    }
}
