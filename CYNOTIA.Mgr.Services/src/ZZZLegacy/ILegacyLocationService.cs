/*
 * Declares location operations for legacy callers. They resolve the unknown location's name and
 * id, add or update locations from DeprecatedImportLocation records, import a LegacyImportLocation
 * through ErrorOr, and list empty locations.
 */
using ErrorOr;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;

#pragma warning disable CS1591

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

/// <summary>
///     This is used for <c>WMS Fusion</c> and legacy web APIs only.
/// </summary>
[Obsolete("This is used for WMS Fusion and legacy web APIs only.")]
public interface ILegacyLocationService
{
    string GetUnknownLocationName();
    /// <summary>
    /// The id has both a synchronous and an async form, so callers without an awaitable context can
    /// still obtain it.
    /// </summary>
    int GetUnknownLocationId();
    Task<int> GetUnknownLocationIdAsync();
    Task<LegacyImportResponse> AddLocationAsync(DeprecatedImportLocation location);
    Task<LegacyImportResponse> UpdateLocationAsync(DeprecatedImportLocation location);
    Task<LegacyImportResponse> AddOrUpdateLocationAsync(DeprecatedImportLocation location);
    Task<ErrorOr<int>> ImportAsync(LegacyImportLocation data);
    /// <summary>
    /// Every filter, from location type to tier, is nullable.
    /// </summary>
    Task<List<Location>> GetEmptyLocationsAsync(LocationType? LocationType, int? Zone, int? Area, int? Row, int? Bay, int? Tier);
}
