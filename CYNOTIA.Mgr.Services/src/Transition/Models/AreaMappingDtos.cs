/*
 * Describes an area's mapping to either a facility or a zone, plus the ErrorOr errors for checking
 * such a mapping. The validation errors cover a missing user or a target id missing for the chosen
 * type. The not-found errors cover a missing area, facility, zone or mapping. Each error is an
 * expression-bodied getter, so every read builds a new Error.
 */
using ErrorOr;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.Transition.Models;

public class AreaMappingDto
{
    public int AreaId { get; set; }
    /// <summary>
    /// Chooses which of FacilityId or ZoneId below is meant to hold the target.
    /// </summary>
    public AreaMappedEntityType MappedEntityType { get; set; }

    // Exactly one of these is populated, matching MappedEntityType.
    public Guid? FacilityId { get; set; }
    public int? ZoneId { get; set; }
}

public static class AreaMappingErrors
{
    public static Error UserRequired =>
        Error.Validation("AreaMapping.UserRequired", "User can't be blank.");

    /// <summary>
    /// Pairs with MappedEntityType: used when the facility case lacks its id, as ZoneIdRequired is
    /// for the zone case.
    /// </summary>
    public static Error FacilityIdRequired =>
        Error.Validation(
            "AreaMapping.FacilityIdRequired",
            "FacilityId is required when mapping to a Facility."
        );

    public static Error ZoneIdRequired =>
        Error.Validation(
            "AreaMapping.ZoneIdRequired",
            "ZoneId is required when mapping to a Zone."
        );

    public static Error AreaNotFound => Error.NotFound(
        "AreaMapping.AreaNotFound",
        "Could not find area."
    );

    public static Error FacilityNotFound =>
        Error.NotFound("AreaMapping.FacilityNotFound", "Could not find facility.");

    public static Error ZoneNotFound => Error.NotFound(
        "AreaMapping.ZoneNotFound",
        "Could not find zone."
    );

    public static Error MappingNotFound =>
        Error.NotFound("AreaMapping.MappingNotFound", "Could not find area mapping.");
}
