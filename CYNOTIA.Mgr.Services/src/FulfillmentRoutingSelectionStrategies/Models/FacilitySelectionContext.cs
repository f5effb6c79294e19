using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Abstract;

namespace CYNOTIA.Mgr.Services.FulfillmentRoutingSelectionStrategies.Models;

/// <summary>
/// Written for IFacilitySelectionStrategy (not shipped): the order being routed and the routing
/// process (with its facility priorities and their facilities loaded).
/// </summary>
public sealed record FacilitySelectionContext(FulfillableOrder Order, FulfillmentRoutingProcess RoutingProcess);
