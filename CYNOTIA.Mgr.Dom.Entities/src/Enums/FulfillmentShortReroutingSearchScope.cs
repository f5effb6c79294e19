namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum FulfillmentShortReroutingSearchScope
{
    // search the whole estate - needs a cross facility consent gate
    AnyFacility,
    // the pick target has a list of facilities in priority order
    SameFacilityPriorityList,
    // just not the facility we just failed at
    ExcludeOriginalFacility
}
