using CYNOTIA.Mgr.Services.WorkOrders.Core.Models;

namespace CYNOTIA.Mgr.Services.WorkOrders.Update.Models;

/// <summary>
/// Full update of the work order header: every header field is overwritten, so a value left null
/// clears it. The order number and client can't be changed; lines change through the line methods.
/// </summary>
public class UpdateWorkOrderWithIds : AddOrUpdateWorkOrderBase
{
    public Guid? OrderProcessId { get; set; }
    public Guid? FacilityId { get; set; }
}

/// <summary>
/// Same update with the process and facility given by name.
/// </summary>
public class UpdateWorkOrderWithNames : AddOrUpdateWorkOrderBase
{
    public string? OrderProcess { get; set; }
    public string? Facility { get; set; }
}

/// <summary>
/// No options yet; kept so the update signature matches the create one.
/// </summary>
public class UpdateWorkOrderConfig
{
}
