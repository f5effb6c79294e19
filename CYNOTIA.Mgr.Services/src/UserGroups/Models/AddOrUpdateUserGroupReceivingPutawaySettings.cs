namespace CYNOTIA.Mgr.Services.UserGroups.Models;

/// <summary>
/// Data carrier for the receiving-putaway-related portion of the UserGroup command.
/// </summary>
public class AddOrUpdateUserGroupReceivingPutawaySettings
{
    /// <summary>
    /// All flags default to false; the area and zone restrictions are independent and may both be
    /// on.
    /// </summary>
    public bool EnableReceivingPutawayApp { get; set; }
    public bool RestrictPutawaysByArea { get; set; }
    public bool RestrictPutawaysByZone { get; set; }
    public bool AllowReceiptEditsForErrors { get; set; }
    public bool EnablePutawayAll { get; set; }
    public bool RequestPutawayToPreferredLocation { get; set; }
    public bool RequireScanEach { get; set; }
    public bool AllowTapSelection { get; set; }
}
