/*
 * Builds the ErrorOr Error values that zone operations report, pairing a fixed code with a
 * readable description. Several factories share one code and differ only in their description; for
 * example, all four missing-zone variants use Zone.NotFound. Per-item factories take an optional
 * batch index and field name and pass both to BulkErrorMetadata.Build. The batch-wide errors that
 * list many ids or names, and EmptyBatch, attach no metadata.
 */
using System;
using System.Collections.Generic;

using ErrorOr;

using CYNOTIA.Mgr.Services.Shared.Errors;

namespace CYNOTIA.Mgr.Services.Zones.Core.Models;

public static class ZoneErrors
{
    /// <summary>
    /// This is an expression-bodied property, so each read builds a new Error. It takes no batch
    /// index or field, so metadata is passed as null.
    /// </summary>
    public static Error NotFound =>
        Error.NotFound(code: "Zone.NotFound", description: "Could not find zone.", metadata: null);

    /// <summary>
    /// batchIndex and field default to null, so single-item callers can omit them; both go to
    /// BulkErrorMetadata.Build unchanged.
    /// </summary>
    public static Error NotFoundById(int id, int? batchIndex = null, string? field = null) =>
        Error.NotFound(
            code: "Zone.NotFound",
            description: $"Could not find zone with id '{id}'.",
            metadata: BulkErrorMetadata.Build(batchIndex, field));

    public static Error NotFoundByName(string zoneName, string facilityName, int? batchIndex = null, string? field = null) =>
        Error.NotFound(
            code: "Zone.NotFound",
            description: $"Could not find zone '{zoneName}' in facility '{facilityName}'.",
            metadata: BulkErrorMetadata.Build(batchIndex, field));

    /// <summary>
    /// Uses the same code as NotFoundByName, but the description shows the facility as its Guid
    /// instead of a name.
    /// </summary>
    public static Error NotFoundByNameAndFacilityId(string zoneName, Guid facilityId, int? batchIndex = null, string? field = null) =>
        Error.NotFound(
            code: "Zone.NotFound",
            description: $"Could not find zone '{zoneName}' in facility '{facilityId}'.",
            metadata: BulkErrorMetadata.Build(batchIndex, field));

    public static Error NameRequired(int? batchIndex = null, string? field = null) =>
        Error.Validation(
            code: "Zone.NameRequired",
            description: "Zone name can't be blank.",
            metadata: BulkErrorMetadata.Build(batchIndex, field));

    public static Error FacilityRequired(int? batchIndex = null, string? field = null) =>
        Error.Validation(
            code: "Zone.FacilityRequired",
            description: "A zone must belong to a facility.",
            metadata: BulkErrorMetadata.Build(batchIndex, field));

    public static Error FacilityNameRequired(int? batchIndex = null, string? field = null) =>
        Error.Validation(
            code: "Zone.FacilityNameRequired",
            description: "Facility name can't be blank.",
            metadata: BulkErrorMetadata.Build(batchIndex, field));

    /// <summary>
    /// This is a Conflict because the name clashes with a zone already in the facility.
    /// DuplicateNamesInBatch is a Validation error for clashes inside the submitted batch itself.
    /// </summary>
    public static Error DuplicateName(string name, int? batchIndex = null, string? field = null) =>
        Error.Conflict(
            code: "Zone.DuplicateName",
            description: $"A zone already exists with the name '{name}' in this facility.",
            metadata: BulkErrorMetadata.Build(batchIndex, field));

    public static Error FacilityNotFound(Guid facilityId, int? batchIndex = null, string? field = null) =>
        Error.NotFound(
            code: "Zone.FacilityNotFound",
            description: $"Could not find facility with id '{facilityId}'.",
            metadata: BulkErrorMetadata.Build(batchIndex, field));

    public static Error FacilityNotFoundByName(string facilityName, int? batchIndex = null, string? field = null) =>
        Error.NotFound(
            code: "Zone.FacilityNotFound",
            description: $"Could not find facility with name '{facilityName}'.",
            metadata: BulkErrorMetadata.Build(batchIndex, field));

    /// <summary>
    /// The ids are joined with ", ", so [4, 7] gives "...can't be deleted: 4, 7.", and an empty
    /// sequence leaves nothing between the colon and the full stop.
    /// </summary>
    public static Error InUse(IEnumerable<int> zoneIds) =>
        Error.Conflict(
            code: "Zone.InUse",
            description: $"The following zones are referenced by other records and can't be deleted: {string.Join(", ", zoneIds)}.");

    /// <summary>
    /// Like NotFound, this property builds a new Error on each read and carries no metadata.
    /// </summary>
    public static Error EmptyBatch =>
        Error.Validation(
            code: "Zone.EmptyBatch",
            description: "At least one zone must be provided.");

    /// <summary>
    /// The two overloads differ only in how the facility is named: a Guid argument selects this
    /// one, and a string selects the next.
    /// </summary>
    public static Error DuplicateNamesInBatch(string name, Guid facilityId, int? batchIndex = null, string? field = null) =>
        Error.Validation(
            code: "Zone.DuplicateNamesInBatch",
            description: $"The batch contains duplicate zones for name '{name}' in facility '{facilityId}'.",
            metadata: BulkErrorMetadata.Build(batchIndex, field));

    public static Error DuplicateNamesInBatch(string name, string facilityName, int? batchIndex = null, string? field = null) =>
        Error.Validation(
            code: "Zone.DuplicateNamesInBatch",
            description: $"The batch contains duplicate zones for name '{name}' in facility '{facilityName}'.",
            metadata: BulkErrorMetadata.Build(batchIndex, field));

    /// <summary>
    /// Every id appears in one description, comma-separated, so a single error covers all the
    /// missing facilities.
    /// </summary>
    public static Error FacilitiesNotFound(IEnumerable<Guid> facilityIds) =>
        Error.NotFound(
            code: "Zone.FacilitiesNotFound",
            description: $"The following facilities could not be found: {string.Join(", ", facilityIds)}.");

    public static Error FacilitiesNotFoundByName(IEnumerable<string> facilityNames) =>
        Error.NotFound(
            code: "Zone.FacilitiesNotFound",
            description: $"The following facilities could not be found: {string.Join(", ", facilityNames)}.");

    /// <summary>
    /// Its own code, Zone.CategoryNotFound, keeps a missing category distinct from a missing zone
    /// when errors are matched by code.
    /// </summary>
    public static Error CategoryNotFound(Guid categoryId, int? batchIndex = null, string? field = null) =>
        Error.NotFound(
            code: "Zone.CategoryNotFound",
            description: $"Could not find zone category with id '{categoryId}'.",
            metadata: BulkErrorMetadata.Build(batchIndex, field));
}
