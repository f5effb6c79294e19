using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.Facilities.Update.Models;

/// <summary>
/// DATADOC: {
///		"name": "PatchFacilityRequest",
///		"properties":
///		[
///			{
///				"name": "name",
///				"schema": {"type":"string"},
///				"description": "The facility's name.",
///				"format": "name"
///			},
///			{
///				"name": "description",
///				"schema": {"type":"string"},
///				"description": "The facility's description.",
///				"format": "description"
///			},
///			{
///				"name": "type",
///				"description": "The facility type."
///			},
///			{
///				"name": "isActive",
///				"schema": {"type":"bool"},
///				"description": "When set to true, the facility can be assigned to various processes"
///			}
///		]
///	}
///	DATADOC-END
/// </summary>
public class PatchFacility
{
	/// <summary>
	/// Defaults to empty, but the patch path never checks for a blank name the way create and
	/// update do.
	/// </summary>
	public string Name { get; set; } = string.Empty;

	public string? Description { get; set; }

	/// <summary>
	/// Value-type members cannot tell "not sent" from a default, which is why PatchAsync relies on
	/// providedFields rather than these values.
	/// </summary>
	public FacilityType Type { get; set; }

	public bool IsActive { get; set; }
}
