/*
 * Catalogue of replenishment errors built with the ErrorOr library. Each getter or method calls an
 * Error factory on every access, pairing a code under the "Replenishment." prefix with a readable
 * message and an ErrorType of NotFound, Conflict, Validation or Failure. The code string is what
 * tells one error from another. Four members take an argument that is interpolated into the
 * message, and the rest are parameterless properties.
 */
using ErrorOr;
using System.Linq;
using System.Threading.Tasks;

namespace CYNOTIA.Mgr.Services.Replenishment.Models;

public static class ReplenishmentErrors
{
	public static Error UserNotFound
	{
		get
		{
			return Error.NotFound("Replenishment.UserNotFound", "Could not find user.");
		}
	}

	public static Error UserGroupMissing
	{
		get
		{
			return Error.Conflict("Replenishment.UserGroupMissing", "User not assigned to a user group.");
		}
	}

	public static Error AppSettingsNotResolved
	{
		get
		{
			return Error.NotFound("Replenishment.AppSettingsNotResolved", "Could not resolve app settings.");
		}
	}

	public static Error AreaCalcTypeUnsupported
	{
		get
		{
			// Classed as Validation; the message names Zone and HomeLocation as the accepted
			// kinds.
			return Error.Validation("Replenishment.AreaCalcTypeUnsupported", "Area calc type is not supported. Use Zone or HomeLocation.");
		}
	}

	public static Error NoEligibleItems
	{
		get
		{
			// Classed as Conflict. The message lists what to check: active items, the "Enable
			// Replenish" flag and the filter criteria.
			return Error.Conflict("Replenishment.NoEligibleItems", "No items found to replenish. Make sure your items are active and have the \"Enable Replenish\" flag turned on. Also check your filter criteria to make sure items aren't being excluded.");
		}
	}

	public static Error AllTasksAlreadyScheduled
	{
		get
		{
			return Error.Conflict("Replenishment.AllTasksAlreadyScheduled", "All possible tasks already scheduled. Based on the planning criteria provided there are already work tasks created that match every result from this request.");
		}
	}

	/// <summary>
	/// Example: LocationOutsideUserZones("A-01") gives "A-01 is not in one of your assigned zones."
	/// A null name interpolates as empty text.
	/// </summary>
	public static Error LocationOutsideUserZones(string name)
	{
		return Error.Conflict("Replenishment.LocationOutsideUserZones", $"{name} is not in one of your assigned zones.");
	}

	public static Error PickRestrictedZone
	{
		get
		{
			return Error.Conflict("Replenishment.PickRestrictedZone", "Cannot complete replen pick due to zone restriction.");
		}
	}

	public static Error PutRestrictedZone
	{
		get
		{
			return Error.Conflict("Replenishment.PutRestrictedZone", "Cannot complete replen put due to zone restriction.");
		}
	}

	public static Error LocationNotFound
	{
		get
		{
			return Error.NotFound("Replenishment.LocationNotFound", "Could not find location.");
		}
	}

	public static Error OriginLocationNotFound
	{
		get
		{
			return Error.NotFound("Replenishment.OriginLocationNotFound", "Origin location not found.");
		}
	}

	/// <summary>
	/// For name X the message reads "Can't perform inventory operations on the X location."
	/// </summary>
	public static Error UnknownLocationDisallowed(string name)
	{
		return Error.Conflict("Replenishment.UnknownLocationDisallowed", $"Can't perform inventory operations on the {name} location.");
	}

	public static Error DeviceNotFound
	{
		get
		{
			return Error.NotFound("Replenishment.DeviceNotFound", "Could not find device.");
		}
	}

	public static Error ItemNotFound
	{
		get
		{
			return Error.NotFound("Replenishment.ItemNotFound", "Could not find item.");
		}
	}

	public static Error ItemHomeLocationMissing
	{
		get
		{
			return Error.Conflict("Replenishment.ItemHomeLocationMissing", "No home location assigned to item.");
		}
	}

	public static Error LocationNotReplenishType
	{
		get
		{
			return Error.Conflict("Replenishment.LocationNotReplenishType", "Location is not a replenishment location.");
		}
	}

	public static Error UpdatedByRequired
	{
		get
		{
			return Error.Validation("Replenishment.UpdatedByRequired", "User associated with the operation can't be blank.");
		}
	}

	public static Error TaskIdsRequired
	{
		get
		{
			return Error.Validation("Replenishment.TaskIdsRequired", "At least one task must be provided.");
		}
	}

	/// <summary>
	/// This and LocationRangeCalcFailed are the only Failure-typed errors here.
	/// </summary>
	public static Error AvailableTaskInfoCalcFailed
	{
		get
		{
			return Error.Failure("Replenishment.AvailableTaskInfoCalcFailed", "Could not calculate available task information.");
		}
	}

	public static Error LocationRangeCalcFailed
	{
		get
		{
			return Error.Failure("Replenishment.LocationRangeCalcFailed", "Could not calculate location range information.");
		}
	}

	public static Error NoTasksAvailable
	{
		get
		{
			return Error.NotFound("Replenishment.NoTasksAvailable", "No tasks available.");
		}
	}

	public static Error LotNumberRequired
	{
		get
		{
			return Error.Validation("Replenishment.LotNumberRequired", "Lot number cannot be empty.");
		}
	}

	public static Error CannotReplenLocationToItself
	{
		get
		{
			return Error.Conflict("Replenishment.CannotReplenLocationToItself", "Cannot replenish location to itself.");
		}
	}

	public static Error MultipleItemsUnsupportedAtLocation
	{
		get
		{
			return Error.Conflict("Replenishment.MultipleItemsUnsupportedAtLocation", "Multiple items not supported at location.");
		}
	}

	/// <summary>
	/// This is Validation, while the similar MultipleItemsUnsupportedAtLocation is a Conflict, so
	/// the two fall into different ErrorType groups.
	/// </summary>
	public static Error MixedLotsNotAllowed
	{
		get
		{
			return Error.Validation("Replenishment.MixedLotsNotAllowed", "Multiple lots not supported at location.");
		}
	}

	/// <summary>
	/// Example: TaskNoLongerAvailable(42) yields a NotFound error whose message begins "Task 42 is
	/// no longer available". The id appears only in the message, so the code is the same for every
	/// task.
	/// </summary>
	public static Error TaskNoLongerAvailable(int taskId)
	{
		return Error.NotFound("Replenishment.TaskNoLongerAvailable", $"Task {taskId} is no longer available; it may have already been completed or removed.");
	}

	/// <summary>
	/// As with TaskNoLongerAvailable, the code is constant and only the message carries the task
	/// id.
	/// </summary>
	public static Error TaskReassigned(int taskId)
	{
		return Error.Conflict("Replenishment.TaskReassigned", $"Task {taskId} was reassigned to another device.");
	}
}
