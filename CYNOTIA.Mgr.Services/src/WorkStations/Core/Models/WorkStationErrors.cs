/*
 * Gathers the ErrorOr errors for work station operations, each pairing a fixed code string with a
 * readable message. Kinds are NotFound, Validation or Conflict, so handlers can group failures by
 * category.
 */
using ErrorOr;

namespace CYNOTIA.Mgr.Services.WorkStations.Core.Models;

public static class WorkStationErrors
{
  /// <summary>
  /// These expression-bodied properties build a new Error on every access, and every code shares
  /// the WorkStation prefix.
  /// </summary>
  public static Error NotFound => Error.NotFound(
    "WorkStation.NotFound", "Could not find work station.");

  public static Error NameRequired => Error.Validation(
    "WorkStation.NameRequired", "Work station name can't be blank.");

  public static Error TypeCannotChange => Error.Validation(
    "WorkStation.TypeCannotChange",
    "A work station's type can't be changed after creation.");

  public static Error FacilityNotFound => Error.NotFound(
    "WorkStation.FacilityNotFound", "Could not find the specified facility.");

  public static Error LocationNotFound => Error.NotFound(
    "WorkStation.LocationNotFound", "Could not find the specified location.");

  public static Error FacilityMismatch => Error.Validation(
    "WorkStation.FacilityMismatch",
    "A location can only be assigned to a work station in the same facility.");

  public static Error UserNotFound => Error.NotFound(
    "WorkStation.UserNotFound", "Could not find the specified user.");

  /// <summary>
  /// The station id goes only into the message, so the code stays constant for matching.
  /// </summary>
  public static Error Occupied(Guid workStationId) => Error.Conflict(
    "WorkStation.Occupied", $"Work station '{workStationId}' is currently occupied by another user.");

  /// <summary>
  /// The raw scan text is echoed into the message, while the code stays fixed.
  /// </summary>
  public static Error StationScanNotFound(string scan) => Error.NotFound(
    "WorkStation.StationScanNotFound",
    $"No active assembly work station matches '{scan}' in this facility.");
}
