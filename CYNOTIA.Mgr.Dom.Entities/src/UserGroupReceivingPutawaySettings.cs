using CYNOTIA.Cmn.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Entities;

/// <summary>
/// Putaway settings. The area flag is obsolete, so use RestrictPutawaysByZone.
/// </summary>
public class UserGroupReceivingPutawaySettings : BaseEntity
{
    /// <summary>
    /// Whether receiving putaway is enabled for this group.
    /// </summary>
    public bool EnableReceivingPutawayApp { get; set; }

    /// <summary>
    /// Deprecated.
    /// </summary>
    [Obsolete]
    public bool RestrictPutawaysByArea { get; set; }

    /// <summary>
    /// Whether to only allow receiving into the user's permitted zones.
    /// </summary>
    public bool RestrictPutawaysByZone { get; set; }

    /// <summary>
    /// Whether to allow editing receipts that have been errored during putaway.
    /// </summary>
    public bool AllowReceiptEditsForErrors { get; set; }

    /// <summary>
    /// Whether to allow the user to putaway all putaway items on the selected receipt without line-by-line seizure beforehand.
    /// </summary>
    public bool EnablePutawayAll { get; set; }
    
    /// <summary>
    /// Whether to allow putting stock away into an alternative location at seize.
    /// </summary>
    public bool RequestPutawayToPreferredLocation { get; set; }

    /// <summary>
    /// Whether to require scanning item for each unit during putaway.
    /// </summary>
    public bool RequireScanEach { get; set; }

    /// <summary>
    /// Whether to allow tap-based selection for putaway (item, location).
    /// </summary>
    public bool AllowTapSelection { get; set; }
}
