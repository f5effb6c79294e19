/*
 * Holds the full set of facility fields shared by the create and update requests, which the
 * services copy one by one onto the Facility entity.
 */
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.Facilities.Core.Models;

/// <summary>
/// Base class for Add or Update facility requests.
/// </summary>
public abstract class AddOrUpdateFacilityBase
{
	public string Name { get; set; } = string.Empty;
	public string? Description { get; set; }
	public FacilityType Type { get; set; }
	/// <summary>
	/// The services also replace a blank or whitespace value with "Etc/UTC", so an explicit empty
	/// string still ends up as UTC.
	/// </summary>
	public string TimeZoneId { get; set; } = "Etc/UTC";
	public string? AddressLine1 { get; set; }
	public string? AddressLine2 { get; set; }
	public string? AddressLine3 { get; set; }
	public string? City { get; set; }
	public string? StateOrRegion { get; set; }
	public string? PostalCode { get; set; }
	public string? CountryCode { get; set; }
	public string? Phone { get; set; }
	public string? Email { get; set; }
	public bool IsActive { get; set; }
	public bool FulfillmentCapable { get; set; }
	public bool CanBeHub { get; set; }
	public bool CanBeTransferSource { get; set; }
}
