/*
 * Models mappings keyed by an area plus a source zone, rather than an area alone, with the rows
 * that list those partitions. AreaZoneMappingDto names the pair and the one facility or target
 * zone it maps to. AreaZonePartitionRow joins each partition's names, location count and any
 * mapping details into one flat record. AreaZoneMappingErrors mirrors the area-only errors under
 * its own "AreaZoneMapping." codes, and adds source-zone, target-zone and partition cases.
 */
using ErrorOr;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.Transition.Models;

public class AreaZoneMappingDto
{
    /// <summary>
    /// Both keys of the pair are nullable, so a DTO can be built with either one left unset.
    /// </summary>
    public int? AreaId { get; set; }
    public int? SourceZoneId { get; set; }
    public AreaMappedEntityType MappedEntityType { get; set; }

    // Exactly one of these is populated, matching MappedEntityType.
    public Guid? FacilityId { get; set; }
    public int? TargetZoneId { get; set; }
}

/// <summary>
/// Flat view of one area/source-zone partition: names and types for display, how many locations
/// fall in it, and the mapping fields.
/// </summary>
public class AreaZonePartitionRow
{
    public int? AreaId { get; set; }
    public string? AreaName { get; set; }
    public string? AreaType { get; set; }
    public int? SourceZoneId { get; set; }
    public string? SourceZoneName { get; set; }
    public string? SourceZoneType { get; set; }
    /// <summary>
    /// Not nullable, unlike the other fields, so every row carries a count, even zero.
    /// </summary>
    public int LocationCount { get; set; }
    public Guid? MappingId { get; set; }
    /// <summary>
    /// Nullable here, unlike in AreaZoneMappingDto, so a row can be built with no mapping filled
    /// in.
    /// </summary>
    public AreaMappedEntityType? MappedEntityType { get; set; }
    public Guid? FacilityId { get; set; }
    public string? FacilityName { get; set; }
    public int? TargetZoneId { get; set; }
    public string? TargetZoneName { get; set; }
}

public static class AreaZoneMappingErrors
{
    public static Error UserRequired =>
        Error.Validation("AreaZoneMapping.UserRequired", "User can't be blank.");

    public static Error FacilityIdRequired =>
        Error.Validation(
            "AreaZoneMapping.FacilityIdRequired",
            "FacilityId is required when mapping to a Facility."
        );

    public static Error TargetZoneIdRequired =>
        Error.Validation(
            "AreaZoneMapping.TargetZoneIdRequired",
            "TargetZoneId is required when mapping to a Zone."
        );

    public static Error AreaNotFound => Error.NotFound(
        "AreaZoneMapping.AreaNotFound",
        "Could not find area."
    );

    public static Error SourceZoneNotFound => Error.NotFound(
        "AreaZoneMapping.SourceZoneNotFound",
        "Could not find source zone."
    );

    public static Error FacilityNotFound =>
        Error.NotFound("AreaZoneMapping.FacilityNotFound", "Could not find facility.");

    public static Error TargetZoneNotFound =>
        Error.NotFound("AreaZoneMapping.TargetZoneNotFound", "Could not find target zone.");

    public static Error MappingNotFound =>
        Error.NotFound(
            "AreaZoneMapping.MappingNotFound",
            "Could not find area/zone mapping."
        );

    /// <summary>
    /// Reported when no locations match the requested area/source-zone pair, as its message states.
    /// </summary>
    public static Error PartitionNotFound =>
        Error.NotFound(
            "AreaZoneMapping.PartitionNotFound",
            "No locations found for that area/zone partition."
        );
}
