using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.FulfillmentRoutingSelectionStrategies.Models;

/// <summary>
/// Written for IFacilitySelectionStrategy (not shipped): one candidate facility, in rank order.
/// </summary>
public sealed record FacilitySelection(Guid FacilityId, string FacilityName, FacilityRoleInFulfillmentRoutingProcess Role);
