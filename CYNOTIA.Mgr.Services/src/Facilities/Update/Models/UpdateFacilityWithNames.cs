using CYNOTIA.Mgr.Services.Facilities.Core.Models;

namespace CYNOTIA.Mgr.Services.Facilities.Update.Models;

/// <summary>
/// DATADOC: {
///		"name": "UpdateFacilityRequest",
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
public class UpdateFacilityWithNames : AddOrUpdateFacilityBase
{
}
